/*
 * Exposes DepositoInfo documents through the generic document facade with a DepositoService. It
 * adds a search by branch and keyword that runs on its own connection, without a transaction.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;
namespace Miratix.Business.Credito
{
    public class DepositoFacade : DocumentFacade<DepositoInfo, DepositoDetail, Business.Credito.DepositoService>
    {
        public DepositoFacade()
            : base(new DepositoService())
        {
        }

        /// <summary>
        /// Buscar depositos
        /// </summary>
        public List<DepositoItem> SearchDepositos(Guid sessionID, int idBranch, string keyword)
        {
            ValidateSession(sessionID);

            List<DepositoItem> result = null;

            try
            {
                // The connection is stored in the inherited Connection field so the finally block
                // can close it whether or not the search succeeds.
                this.Connection = DataServices.OpenConnection();

                DepositoService service = new DepositoService(sessionID, this.Connection);
                result = service.SearchDepositos(idBranch, keyword);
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
