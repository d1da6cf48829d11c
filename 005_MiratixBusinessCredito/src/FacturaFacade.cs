/*
 * Exposes FacturaInfo documents through the generic document facade with a FacturaService. It adds
 * a search by branch, keyword, debtor and debtor group that runs on its own connection, without a
 * transaction.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;
namespace Miratix.Business.Credito
{
    public class FacturaFacade : DocumentFacade<FacturaInfo, FacturaDetail, Business.Credito.FacturaService>
    {
        public FacturaFacade()
            : base(new FacturaService())
        {
        }

        /// <summary>
        /// Buscar facturas 
        /// </summary>
        public List<FacturaItem> SearchFacturas(Guid sessionID, int idBranch, string keyword, int idDeudor, int idGrupoDeudor)
        {
            ValidateSession(sessionID);

            List<FacturaItem> result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                // The service is read-only here, bound only to the connection, which the finally
                // block closes.
                FacturaService service = new FacturaService(sessionID, this.Connection);
                result = service.SearchFacturas(idBranch, keyword, idDeudor, idGrupoDeudor);
            }
            catch (Exception exception)
            {
                HandlException(exception);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            // Null when the search failed and HandlException did not throw.
            return result;
        }
    }
}
