/*
 * Session-checked entry points for collection jobs. Each method validates the session, opens its
 * own connection, builds a CobranzaService on the facade's Connection and Transaction, and closes
 * the connection in finally. Exceptions go to HandlException. Unless that method throws, the read
 * methods then return their initial value, 0 or null. Only UpdateCobranza opens a transaction.
 */
using Miratix.Kernel;
using Miratix.Kernel.Search;
using System;
using System.Data;

namespace FensaLin.Custom.Credito
{
    public class CobranzaFacade : Facade
    {
        /// <summary>
        /// Método que leer la cantidad total de registros
        /// </summary>
        /// <param name="sessionID">Identificador de la sesión</param>
        /// <param name="idBranch">Clave de la sucursal</param>
        /// <param name="conditions">Filtro de datos (buscador)</param>
        public int GetTotalRecorsJobs(Guid sessionID, int idBranch, SearchConditionCollection conditions)

        {
            // Validation runs before any connection is opened, so an invalid session costs no
            // database work.
            this.ValidateSession(sessionID);

            int totalRecords = 0;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                // The count is computed by the service from the same branch and search conditions
                // used for paging.
                var cobranzaService = new CobranzaService(sessionID, Connection, Transaction);
                totalRecords = cobranzaService.GetTotalRecorsJobs(idBranch, conditions);
            }

            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(Connection);
            }

            // Stays 0 when the service call failed and HandlException did not throw.
            return totalRecords;
        }

        /// <summary>
        /// Para las paginaciones + el calculo de visualizar si ay mas paginas
        /// </summary>
        public int GetNumberOfPagesJobs(Guid sessionID, int idBranch, SearchConditionCollection conditions)
        {
            this.ValidateSession(sessionID);

            int numberOfPages = 0;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                var cobranzaService = new CobranzaService(sessionID, Connection, Transaction);
                // The page count comes from the service using the same filters. No page size is
                // passed here.
                numberOfPages = cobranzaService.GetNumberOfPagesJobs(idBranch, conditions);
            }

            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(Connection);
            }

            return numberOfPages;
        }

        public DataTable SearchJobs(Guid sessionID, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            this.ValidateSession(sessionID);
            DataTable jobs = null;
            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();
                var cobranzaService = new CobranzaService(sessionID, Connection, Transaction);
                // The page and pageSize values are passed through unchanged. Sorting comes from
                // sortOrder.
                jobs = cobranzaService.SearchJobs(idBranch, conditions, sortOrder, page, pageSize);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(Connection);
            }
            // Null if the search failed and HandlException did not throw.
            return jobs;
        }

        public void UpdateCobranza(Guid sessionID, CobranzaFormatoInfo info)
        {
            this.ValidateSession(sessionID);
            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();
                try
                {
                    // The transaction is begun on the freshly opened connection and given to the
                    // service. Its writes become permanent only at Commit.
                    this.Transaction = Connection.BeginTransaction();

                    var cobranzaService = new CobranzaService(sessionID, Connection, Transaction);
                    cobranzaService.UpdateCobranza(info);

                    this.Transaction.Commit();
                }
                catch (Exception)
                {
                    // Rolls back any partial update, then rethrows so the outer catch sends the
                    // error to HandlException.
                    this.Transaction.Rollback();
                    throw;
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(Connection);
            }
        }
    }
}
