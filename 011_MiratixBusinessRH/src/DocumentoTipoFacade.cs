/*
 * Catalog facade for document types, adding a keyword search filtered by process and branch.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.RH
{
    public class DocumentoTipoFacade : CatalogFacade<DocumentoTipoInfo, DocumentoTipoService>
    {
        #region "Constructors"
        public DocumentoTipoFacade()
            : base(new DocumentoTipoService())
        {

        }
        #endregion

        #region "Methods"
        /// <summary>
        /// Searches over a plain connection with no transaction. If the service call fails and
        /// HandlException returns, the caller receives null.
        /// </summary>
        public List<DocumentoTipoInfo> BuscarDocumentoTipo(Guid sessionID, String proceso, Int32 idBranch, String keyWord)
        {
            this.ValidateSession(sessionID);

            List<DocumentoTipoInfo> result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                DocumentoTipoService service = new DocumentoTipoService(sessionID, this.Connection);

                // The service takes keyWord before idBranch, so the arguments are reordered
                // relative to this method's own signature.
                result = service.BuscarDocumentoTipo(proceso, keyWord, idBranch);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }
        #endregion
    }
}
