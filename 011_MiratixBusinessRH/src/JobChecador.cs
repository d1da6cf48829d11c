/*
 * Turns a schedule into one queued job per checador schedule item, and later runs each job from
 * the item stored in it. Enqueue loads the schedule's items under the system session, serializes
 * each item into a job's Parameters and queues the job under TAG. Execute deserializes that item
 * back and acts only when its event name is "Descargar Transacciones", downloading transactions
 * for the item's checador.
 */
using System;
using System.Data;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;
using static Miratix.Kernel.Server;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
    public class JobChecador : IQueueable
    {
        public const string TAG = "RH_CHECADORES";
        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            // Parameters must hold the JSON written by Enqueue; an item with any other event name
            // finishes without action.
            var scheduleChecador = JsonConvert.DeserializeObject<ChecadorScheduleItem>(job.Parameters);
            if (scheduleChecador.Evento.Nombre == "Descargar Transacciones")
            {
                var checadorFacade = new ChecadorFacade();
                checadorFacade.DownloadTransacciones(job.Session.SessionID, scheduleChecador.IdChecador);
            }
        }

        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            SessionInfo session = Miratix.Kernel.Server.Sessions.GetSystemSession();
            var checadorSvc = new ChecadorFacade();
            var scheduleChecadors = checadorSvc.LoadChecadorSchedule(session.SessionID, schedule.Identity);

            // A null item list queues nothing, because the null-conditional call skips ForEach.
            scheduleChecadors?.ForEach(item =>
            {
                var jobSvc = new JobService(session.SessionID, connection, transaction);
                string parameters = JsonConvert.SerializeObject(item);
                // Reference is a timestamp to the minute followed by the schedule identity, so all
                // items queued for one schedule within the same minute share one Reference.
                Job job = new Job()
                {
                    ReferenceDate = DateTime.Now,
                    Parameters = parameters,
                    Reference = DateTime.Now.ToString("yyyyMMddHHmm") + schedule.Identity,
                    ScheduleDate = DateTimeOffset.Now
                };
                jobSvc.EnqueueJob(TAG, job);
            });
        }
    }
}
