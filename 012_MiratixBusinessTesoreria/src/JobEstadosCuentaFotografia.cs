/*
 * Queues and runs a job that takes a snapshot of account statements for one day. Enqueue stores
 * today's date as the "fecha" JSON parameter on a Job and queues it under TAG with the system
 * session. Execute keeps the job's session, reads that date back and passes both to
 * CuentaPorPagarFacade.FotografiaEstadoCuenta.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;
using static Miratix.Kernel.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;

namespace Miratix.Business.Tesoreria
{
    public class JobEstadosCuentaFotografia : IQueueable
    {
        /// <summary>
        /// Queue key passed to EnqueueJob, also quoted in the wrapped error message.
        /// </summary>
        public const string TAG = "TREAS_EDO_CTA_FOTO";
        SessionInfo Session;

        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            try
            {
                Guid session = SystemSession.SessionID;
                JobService job = new JobService(session, connection, transaction);
                JObject parameters = new JObject();
                // The date is fixed when the job is queued; Execute snapshots that day even when
                // the job runs after midnight.
                parameters.Add("fecha", DateTime.Now.ToString("yyyy-MM-dd"));
                Job item = new Job();
                item.ReferenceDate = DateTime.Now;
                item.Parameters = JsonConvert.SerializeObject(parameters);
                // The reference is a 12-digit minute stamp followed by the schedule identity, so
                // two enqueues of the same schedule within one minute get equal references.
                item.Reference = DateTime.Now.ToString("yyyyMMddHHmm") + schedule.Identity;
                item.ScheduleDate = DateTimeOffset.Now;

                job.EnqueueJob(JobEstadosCuentaFotografia.TAG, item);
            }
            catch (BusinessException)
            {
                // A BusinessException is rethrown unchanged so it is not wrapped a second time by
                // the handler below.
                throw;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al encolar el job " + JobEstadosCuentaFotografia.TAG, ex);
            }
        }
        /// <summary>
        /// Execute reads the session and the queued date ("fecha") from the job.
        /// </summary>
        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            // Session is stored on the instance because FotografiaEstadoCuenta reads it from
            // there, so it must be set first.
            Session = job.Session;
            FotografiaEstadoCuenta(job);
        }

        private void FotografiaEstadoCuenta(Job job)
        {
            CuentaPorPagarFacade facade = new CuentaPorPagarFacade();
            // The cast turns the stored "yyyy-MM-dd" value into a DateTime with no time of day.
            facade.FotografiaEstadoCuenta(Session.SessionID, (DateTime)JObject.Parse(job.Parameters)["fecha"]);
        }
    }
}
