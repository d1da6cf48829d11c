/*
 * Gives session-checked access to finiquito authorization records: paged search, single-record
 * detail, update, delete and two selection lists. Each public method validates the session, opens
 * the default connection, builds a FiniquitoAutorizacionService on it, delegates to it, and closes
 * the connection in a finally block. Update and delete run in a transaction that is committed on
 * success; on failure it is rolled back and the exception is rethrown into the outer catch. Errors
 * go to HandlException, and when that handler returns, reads give back their starting value: 0,
 * null or an empty table.
 */
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using System;
using System.Data;

namespace Miratix.Business.RH
{
    public class FiniquitoAutorizacionFacade : Facade
    {
        /// <summary>
        /// Counts matching records for the branch. Together with GetNumberOfPagesAutorizacion and
        /// SearchAutorizacion it feeds a paged list, and each of the three calls opens its own
        /// connection.
        /// </summary>
        public int GetTotalRecordsAutorizacion(Guid sessionID, int idBranch, SearchConditionCollection conditions)
        {
            ValidateSession(sessionID);
            int totalRecords = 0;
            try {
                Connection = DataServices.OpenConnection();
                FiniquitoAutorizacionService service = new FiniquitoAutorizacionService(sessionID, Connection, Transaction);
                totalRecords = service.GetTotalRecordsAutorizacion(idBranch, conditions);
            }
            catch (Exception ex) {
                HandlException(ex);
            }
            finally {
                DataServices.CloseConnection(Connection);
            }
            return totalRecords;
        }

        public int GetNumberOfPagesAutorizacion(Guid sessionID, int idBranch, SearchConditionCollection conditions)
        {
            ValidateSession(sessionID);
            int numberOfPages = 0;
            try {
                Connection = DataServices.OpenConnection();
                FiniquitoAutorizacionService service = new FiniquitoAutorizacionService(sessionID, Connection, Transaction);
                numberOfPages = service.GetNumberOfPagesAutorizacion(idBranch, conditions);
            }
            catch (Exception ex) {
                HandlException(ex);
            }
            finally {
                DataServices.CloseConnection(Connection);
            }
            return numberOfPages;
        }

        /// <summary>
        /// page and pageSize are passed unchanged to the service search; the result stays null if
        /// the search fails and HandlException returns.
        /// </summary>
        public DataTable SearchAutorizacion(Guid sessionID, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize) {
            ValidateSession(sessionID);
            DataTable dataTable = null;
            try {
                Connection = DataServices.OpenConnection();
                FiniquitoAutorizacionService service = new FiniquitoAutorizacionService(sessionID, Connection, Transaction);
                dataTable = service.SearchAutorizacion(idBranch, conditions, sortOrder, page, pageSize);
            }
            catch (Exception ex) {
                HandlException(ex);
            }
            finally {
                DataServices.CloseConnection(Connection);
            }
            return dataTable;
        }

        /// <summary>
        /// Returns null rather than an empty object when the lookup fails, including the service's
        /// not-found BusinessException, as long as HandlException returns.
        /// </summary>
        public FiniquitoAutorizacionInfo GetDetailFiniquitoAutorizacion(Guid sessionID, int idFiniquitoAutorizacion) {
            ValidateSession(sessionID);
            FiniquitoAutorizacionInfo info = null;
            try {
                Connection = DataServices.OpenConnection();
                FiniquitoAutorizacionService service = new FiniquitoAutorizacionService(sessionID, Connection, Transaction);
                info = service.GetDetailFiniquitoAutorizacion(idFiniquitoAutorizacion);
            }
            catch (Exception ex) {
                HandlException(ex);
            }
            finally {
                DataServices.CloseConnection(Connection);
            }
            return info;
        }

        public void UpdateFiniquitoAutorizacion(Guid sessionID, FiniquitoAutorizacionInfo info) {
            ValidateSession(sessionID);
            try {
                Connection = DataServices.OpenConnection();
                try {
                    Transaction = Connection.BeginTransaction();
                    FiniquitoAutorizacionService service = new FiniquitoAutorizacionService(sessionID, Connection, Transaction);
                    // The service's duplicate check and its update both run on this transaction,
                    // so the check sees the same connection state as the write.
                    service.UpdateFiniquitoAutorizacion(info);
                    Transaction.Commit();
                }
                catch (Exception ex) {
                    // Rollback comes before the rethrow, so the outer catch and HandlException
                    // receive the original exception with the transaction already undone.
                    Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex) {
                HandlException(ex);
            }
            finally {
                DataServices.CloseConnection(Connection);
            }
        }

        public void DeleteFiniquitoAutorizacion(Guid sessionID, int idFiniquitoAutorizacion) {
            ValidateSession(sessionID);
            try {
                Connection = DataServices.OpenConnection();
                try {
                    Transaction = Connection.BeginTransaction();
                    FiniquitoAutorizacionService service = new FiniquitoAutorizacionService(sessionID, Connection, Transaction);
                    // Delete follows the same commit-or-rollback sequence as the update above.
                    service.DeleteFiniquitoAutorizacion(idFiniquitoAutorizacion);
                    Transaction.Commit();
                }
                catch (Exception ex) {
                    Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex) {
                HandlException(ex);
            }
            finally {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Lists payroll classes for selection; it is read-only, so no transaction is started.
        /// </summary>
        public DataTable LoadClasesNomina(Guid sessionID) {
            ValidateSession(sessionID);
            DataTable dataTAble = new DataTable();
            try {
                Connection = DataServices.OpenConnection();
                FiniquitoAutorizacionService service = new FiniquitoAutorizacionService(sessionID, Connection, Transaction);
                dataTAble = service.LoadClasesNomina();
            }
            catch (Exception ex) {
                HandlException(ex);
            }
            finally {
                DataServices.CloseConnection(Connection);
            }
            return dataTAble;
        }

        /// <summary>
        /// Lists RH.fxFiniquitosAutorizaCBO rows for selection, using the same read-only flow as
        /// LoadClasesNomina.
        /// </summary>
        public DataTable LoadFiniquitosAutoriza(Guid sessionID)
        {
            ValidateSession(sessionID);
            DataTable dataTAble = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                FiniquitoAutorizacionService service = new FiniquitoAutorizacionService(sessionID, Connection, Transaction);
                dataTAble = service.LoadFiniquitosAutoriza();
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dataTAble;
        }
    }
}
