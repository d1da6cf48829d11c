/*
 * Queue job that re-checks taxpayer RFCs. It ignores the connection handed to Execute and opens
 * its own, loads the RFCs to verify through ContribuyenteService, and calls ConsultarRfcInscrito
 * for each row with its company id. Any error stops the loop and is rethrown as a
 * BusinessException. The connection is closed in finally.
 */
using System;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class JobValidarRFC : IQueueable
    {
        private SessionInfo Session;
        public void Enqueue(ScheduleInfo schedule, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction = null)
        {
            throw new NotSupportedException();
        }

        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            // ExecuteValidacion reads Session, so calling it directly without Execute first leaves
            // Session unset.
            Session = job.Session;
            ExecuteValidacion(job);
        }

        public void ExecuteValidacion(Job job)
        {
            IDbConnection Connection = null;

            try
            {
                // Uses a fresh connection without a transaction, so each RFC check stands alone
                // and earlier checks are kept if a later one fails.
                Connection = DataServices.OpenConnection();

                ContribuyenteService srv = new ContribuyenteService(Session.SessionID, Connection);
                DataTable dtContribuyentes = srv.LoadRfcVerfiicar();

                foreach (DataRow item in dtContribuyentes.Rows)
                {
                    // Each row needs an RFC column and an IdEmpresa column that unboxes as int.
                    srv.ConsultarRfcInscrito(item["RFC"].ToString(), (int)item["IdEmpresa"]);
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al verificar los RFC con el PAC", ex);
            }
            finally
            {
                // Closes only a connection that was opened and is still open; if OpenConnection
                // threw, Connection is still null and nothing is closed.
                if (Connection != null && Connection.State == ConnectionState.Open)
                    DataServices.CloseConnection(Connection);
            }
        }
    }
}
