/*
 * Lets the presentation layer reset a job or read its details. Each public method validates the
 * session first, opens a connection, builds a JobService on it, and closes the connection in
 * finally, even on failure. Reset runs its change inside a transaction it begins and commits
 * itself. GetDetail only reads. Errors in either method go to HandlException.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Queue.Services;

namespace Miratix.Kernel.Queue
{
    public class JobFacade : Facade
    {
        /// <summary>
        /// Reinicia info del trabajo
        /// </summary>
        public void Reset(Guid sessionID, int jobID)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                try
                {
                    // The transaction is begun on the connection just opened and handed to
                    // JobService, so the whole reset is committed or undone as one unit.
                    Transaction = DataServices.BeginTransaction(Connection);
                    var service = new JobService(sessionID, Connection, Transaction);

                    service.Reset(jobID);

                    Transaction.Commit();
                }
                catch (Exception e)
                {
                    // The reset is undone before the exception is rethrown, so the outer catch
                    // reports it and finally still closes the connection.
                    Transaction.Rollback();
                    throw e;
                }
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }


        /// <summary>
        /// Devuelve info del trabajo
        /// </summary>
        public Job GetDetail(Guid sessionID, int jobID)
        {
            ValidateSession(sessionID);
            // Stays null if the lookup throws and HandlException returns.
            Job detail = null;

            try
            {
                Connection = DataServices.OpenConnection();

                // No transaction is begun for this read; the inherited Transaction is passed as it
                // is.
                var service = new JobService(sessionID, Connection, Transaction);

                detail = service.GetDetail(jobID);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return detail;
        }
    }
}
