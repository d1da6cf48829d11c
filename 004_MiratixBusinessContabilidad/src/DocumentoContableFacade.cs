/*
 * Gives callers session-based access to accounting documents. CatalogosList reads a list of
 * catalogs over a connection it opens and closes itself. Two helpers turn JSON text into
 * EntidadItem and ImporteItem detail objects without database work. Each method builds a
 * DocumentoContableService for the given session, delegates to it, and passes exceptions to
 * HandlException.
 */
using System;
using System.Data;

using Miratix.Kernel.Business;

using Miratix.Data;

namespace Miratix.Business.Contabilidad
{
    public class DocumentoContableFacade : CatalogFacade<DocumentoContableInfo, DocumentoContableService>
    {
        public DataTable CatalogosList(Guid sessionID)
        {
            ValidateSession(sessionID);
            DataTable result = null;

            try
            {
                Connection = DataServices.OpenConnection();
                this.Service = new DocumentoContableService(sessionID, Connection);
                result = Service.CatalogosList();
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }
        #region Detail methods
        public EntidadItem CreateEntidad(Guid sessionID, string json)
        {
            // This blank item, built with the session ID, is what comes back if deserialization
            // fails and HandlException returns.
            EntidadItem result = new EntidadItem(sessionID);
            try
            {
                this.Service = new DocumentoContableService(sessionID, Connection);
                result = Service.CreateEntidad(json);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {

            }
            return result;
        }
        public ImporteItem CreateImporte(Guid sessionID, string json)
        {
            ImporteItem result = new ImporteItem(sessionID);
            try
            {
                this.Service = new DocumentoContableService(sessionID, Connection);
                result = Service.CreateImporte(json);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {

            }
            return result;
        }
        #endregion
        public DocumentoContableFacade() : base(new DocumentoContableService())
        {

        }
    }
}
