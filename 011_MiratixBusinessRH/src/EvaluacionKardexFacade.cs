/*
 * Gives session-checked access to evaluation kardex records. Each public method validates the
 * session ID, opens a connection through DataServices, builds an EvaluacionKardexService on that
 * connection and the instance's Transaction, makes one service call, and closes the connection in
 * a finally block. Update and ProcesarTransacciones begin a transaction, commit it on success and
 * roll it back before rethrowing. The read methods begin no transaction. If a failure reaches
 * HandlException and that returns normally, the method returns its local's starting value.
 * Connection and Transaction are instance properties that every call overwrites, so overlapping
 * calls on one facade instance share them.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Search;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Clase que implementa los Facades de EvaluacionKardexFacade
    /// </summary>
     public class EvaluacionKardexFacade:Facade
     {
       /// <summary>
       /// Reads one record by identity and begins no transaction, so the service gets whatever
       /// Transaction the instance already holds.
       /// </summary>
       public  EvaluacionKardexInfo GetDetail(Guid sessionID, int identity)
        {
            this.ValidateSession(sessionID);
            // Starts as null, so a failure that HandlException handles without throwing returns
            // null to the caller.
            EvaluacionKardexInfo info = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                EvaluacionKardexService service = new EvaluacionKardexService(sessionID, this.Connection, this.Transaction);
                info = service.GetDetail(identity);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                // Runs on success and on failure, so the connection opened above is released even
                // when the service throws.
                DataServices.CloseConnection(this.Connection);
            }
            return info;
        }

        /// <summary>
        /// Método para actualizar un EvaluacionKardexInfo.
        /// </summary>
        public EvaluacionKardexInfo Update(Guid sessionID, EvaluacionKardexInfo info)
        {
            this.ValidateSession(sessionID);
            try
            {
                this.Connection = DataServices.OpenConnection();
                // The inner try lets a failure after BeginTransaction be rolled back before it
                // reaches the outer catch; the finally then closes the connection.
                try
                {
                    this.Transaction = this.Connection.BeginTransaction();
                    // Captured before the save because info is replaced by the result of
                    // service.Update; a check after that line would read the returned object's ID
                    // instead of the caller's.
                    var add = info.ID == 0;
                    EvaluacionKardexService service = new EvaluacionKardexService(sessionID, this.Connection, this.Transaction);
                    info = service.Update(info);
                    if (add)
                    {
                        // Runs only for a record whose ID was 0 and before Commit, so an exception
                        // from Enqueue lands in the rollback below together with the preceding
                        // Update.
                        service.Enqueue(info);
                    }
                    this.Transaction.Commit();
                }
                catch
                {
                    this.Transaction.Rollback();
                    // A bare throw keeps the original stack trace for HandlException in the outer
                    // catch.
                    throw;
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            // After a handled failure this may be the object returned by service.Update, even
            // though the transaction holding that save was rolled back.
            return info;
        }
        /// <summary>
        /// Passes the record and date to the service inside one transaction; nothing is returned,
        /// so a caller learns of a failure only through HandlException.
        /// </summary>
        public void ProcesarTransacciones(Guid sessionID, EvaluacionKardexInfo info, DateTime fecha)
        {
            this.ValidateSession(sessionID);
            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                    this.Transaction = this.Connection.BeginTransaction();
                    EvaluacionKardexService service = new EvaluacionKardexService(sessionID, this.Connection, this.Transaction);
                    service.ProcesarTransacciones(info, fecha);
                    this.Transaction.Commit();
                }
                catch
                {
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
                DataServices.CloseConnection(this.Connection);
            }
        }

        
        /// <summary>
        /// Obtiene el total de un EvaluacionKardex.
        /// </summary>
        public int GetTotalRecords
         (Guid sessionID, int idBranch, SearchConditionCollection conditions)
        {
            // Counts the records that match the conditions for the branch. This count,
            // GetNumberOfPages and Search each open their own connection, so together they can
            // describe different moments of the data.
            this.ValidateSession(sessionID);
            int total = 0;
            try
            {
                this.Connection = DataServices.OpenConnection();
                EvaluacionKardexService service = new EvaluacionKardexService(sessionID, this.Connection, this.Transaction);
                total = service.GetTotalRecords( idBranch, conditions);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return total;
        }

        /// <summary>
        /// Método para obtener el máximo número de paginas que puede dar la
        /// busqueda de un EvaluacionKardex.
        /// </summary>
        public int GetNumberOfPages
         (Guid sessionID, int idBranch, SearchConditionCollection conditions)
        {
            this.ValidateSession(sessionID);
            int numberOfPages = 0;
            try
            {
                this.Connection = DataServices.OpenConnection();
                EvaluacionKardexService service = new EvaluacionKardexService(sessionID, this.Connection, this.Transaction);
                // No page size is passed in, so the pageSize a caller later gives Search plays no
                // part in this result.
                numberOfPages = service.GetNumberOfPages(idBranch, conditions);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return numberOfPages;
        }

        /// <summary>
        /// Método de búsqueda de un EvaluacionKardex.
        /// </summary>
        public DataTable Search
         (Guid sessionID, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, Int32 page, Int32 pageSize)
        {
            this.ValidateSession(sessionID);
            DataTable dataTable = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                EvaluacionKardexService service = new EvaluacionKardexService(sessionID, this.Connection, this.Transaction);
                // page and pageSize are passed through unchecked, so any range rules for them
                // belong to the service.
                dataTable = service.Search(idBranch, conditions, sortOrder, page, pageSize);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            // Null if HandlException handled a failure and returned.
            return dataTable;
        }

       

     }
}
