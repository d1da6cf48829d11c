/*
 * Runs print-batch operations for a validated session, with the same flow in every method. Each
 * method checks the session id, opens a connection into the shared Connection property, and builds
 * a LoteImpresionService on it. It then returns what the service produced and closes the
 * connection in finally. Create is the one write path: it wraps the service call in a transaction,
 * commits on success, and rolls back and rethrows on failure. The outer catch then passes the
 * error to HandlException. If HandlException returns instead of throwing, each method returns its
 * starting value.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;


namespace Miratix.Kernel.Printing
{
    public class LoteImpresionFacade : Facade
    {
        public LoteImpresionInfo Create(Guid sessionID, string jobSourceTag, LoteImpresionParameters parameters)
        {
            // Starts as an empty object rather than null, so if HandlException swallows the error
            // the caller gets this blank instance.
            LoteImpresionInfo response = new LoteImpresionInfo();
            // Validation runs before the try, so a rejected session propagates directly without
            // opening a connection or reaching HandlException.
            this.ValidateSession(sessionID);
            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                    this.Transaction = DataServices.BeginTransaction(this.Connection);
                    // The service gets the transaction, so everything service.Create writes is
                    // committed or rolled back as one unit.
                    LoteImpresionService service = new LoteImpresionService(sessionID, this.Connection, this.Transaction);
                    response = service.Create(jobSourceTag, parameters);
                    this.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Undoes partial writes before the exception is rethrown to the outer catch
                    // below.
                    this.Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {                
                this.HandlException(ex);
            }
            finally
            {
                // Runs on success and on failure alike, so the connection opened above is closed
                // on every path that reached the try.
                DataServices.CloseConnection(this.Connection);
            }
            return response;
        }

        public string GetStatus(Guid sessionID, int idLote)
        {
            string status = string.Empty;
            this.ValidateSession(sessionID);
            try
            {
                this.Connection = DataServices.OpenConnection();
                {
                    // Reads use the two-argument constructor and so run with no transaction.
                    LoteImpresionService service = new LoteImpresionService(sessionID, this.Connection);
                    status = service.GetStatus(idLote);
                };
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return status;
        }

        public LoteImpresionInfo GetDetail(Guid sessionID, int id)
        {
            // Stays null if the service finds nothing or HandlException swallows an error.
            LoteImpresionInfo res = null;
            this.ValidateSession(sessionID);
            try
            {
                this.Connection = DataServices.OpenConnection();
                {
                    LoteImpresionService service = new LoteImpresionService(sessionID, this.Connection);
                    res = service.GetDetail(id);
                };
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return res;
        }

        public string[] GetFiles(Guid sessionID, int idLote)
        {
            this.ValidateSession(sessionID);
            string[] res = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                {
                    LoteImpresionService service = new LoteImpresionService(sessionID, this.Connection);
                    res= service.GetFiles(idLote);
                };
            }
            catch (Exception ex)
            {
                this.HandlException(ex);                
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return res;
        }
    }
}
