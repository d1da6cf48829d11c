/*
 * Queued job that re-evaluates comprobante cancellations applied on a given day. Enqueue records
 * the current date in the job parameters as JSON with a "fecha" key in yyyy-MM-dd form. Execute
 * parses that date back with the same pattern and opens its own connection into the Connection
 * field, which LoadCancelacionesAplicadas then reads to fetch the day's rows. Each row goes to
 * ComprobanteCancelacionService.EvaluarProceso inside its own transaction. Success commits that
 * row, and a failure rolls it back and is logged, so one bad item neither undoes nor blocks the
 * others. The connection is closed in finally.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Queue;
using static Miratix.Kernel.Server;
using Miratix.Kernel.Tracing;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System;
using Miratix.Kernel.Security;
using Miratix.Business.Contabilidad;
using Newtonsoft.Json;
using Newtonsoft;
using Newtonsoft.Json.Linq;
using System.Globalization;

namespace Miratix.Business.Contabilidad
{
    public class JobComprobanteCancelacion : IQueueable 
    {
        public const string TAG = "ACCOUNTING_COMPROBAR_CANCELACION";

        /// <summary>
        /// These fields are shared between Execute and LoadCancelacionesAplicadas. Connection must
        /// be opened by Execute before the load runs, and Transaction is replaced for every row
        /// processed.
        /// </summary>
        private IDbConnection Connection;
        private IDbTransaction Transaction;

        #region Encolar Job

        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            try
            {
                var sessionID = SystemSession.SessionID;
                JobService jobService = new JobService(sessionID, connection, transaction);

                var jsonData = new JObject();
                jsonData.Add("fecha", DateTime.Now.ToString("yyyy-MM-dd"));

                Job job = new Job();
                job.ReferenceDate = DateTime.Now;
                job.Parameters = JsonConvert.SerializeObject(jsonData);
                job.Reference = DateTime.Now.ToString("yyyyMMddHHmm") + schedule.Identity;
                job.ScheduleDate = DateTimeOffset.Now;

                jobService.EnqueueJob(JobComprobanteCancelacion.TAG, job);
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {

                throw new BusinessException("Error al encolar el job ACCOUNTING_COMPROBAR_CANCELACION", ex);
            }
        }

        #endregion

        #region Interface Members

        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            // conexion de esqlserver
            try
            {
                // The connection and transaction passed to Execute are not used. All work here
                // runs on this separately opened connection.
                Connection = DataServices.OpenConnection();

                JObject jsonData = JObject.Parse(job.Parameters);
                // Parsing with the invariant culture and the exact pattern Enqueue wrote makes the
                // date read back the same on any server culture. The result carries a midnight
                // time, and that is the value @Fecha receives.
                DateTime fecha = DateTime.ParseExact(jsonData["fecha"].ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture);

                List<CancelacionAplicadaInfo> cancelaciones = LoadCancelacionesAplicadas(fecha);

                foreach (CancelacionAplicadaInfo cancelacion in cancelaciones)
                {
                    try
                    {
                        Transaction= Connection.BeginTransaction();
                        ComprobanteCancelacionService cancelacionService = new ComprobanteCancelacionService(job.Session.SessionID, Connection, Transaction);
                        cancelacionService.EvaluarProceso(cancelacion.IdComprobanteCancelacion);
                        Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Rollback discards only this row's work, because earlier rows have
                        // already been committed.
                        Transaction.Rollback();
                        Miratix.Kernel.Tracing.EventLog.WriteEntry("Error al procesar la cancelación del comprobante " + cancelacion.IdComprobante +
                            ".\r\n" + ex.ToString(), EventLogType.Error);
                    }
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al evaluar las cancelaciones aplicadas", ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        public List<CancelacionAplicadaInfo> LoadCancelacionesAplicadas(DateTime fecha)
        {

            try
            {
                // No transaction is passed, since this query runs before Execute begins any
                // per-row transaction.
                FunctionSQL fxCancelacionesAplicadas = new FunctionSQL("Accounting", "fxCancelacionesAplicadas", Connection);
                fxCancelacionesAplicadas.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha;
                DataTable LstCancelaciones = fxCancelacionesAplicadas.GetTable();

                List<CancelacionAplicadaInfo> cancelacionesAplicadas = LstCancelaciones.ToList<CancelacionAplicadaInfo>();

                return cancelacionesAplicadas;
            }
            catch (Exception ex)
            {

                throw new BusinessException("Error al consultar las cancelaciones aplicadas", ex);
            }



           
        }

        #endregion Interface Members

        #region Clases
        /// <summary>
        /// EvaluarProceso is keyed by IdComprobanteCancelacion, while IdComprobante appears only in
        /// the error log.
        /// </summary>
        public class CancelacionAplicadaInfo
        {
            public string IdComprobanteCancelacion { get; set; }

            public DateTime FechaSys { get; set; }

            public string IdComprobante { get; set; }

            public DateTime FechaComprobante { get; set; }

            
           
        }
        #endregion
    }

}
