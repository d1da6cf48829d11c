/*
 * Queues one job per schedule run that saves a snapshot of customer account statements, then runs
 * it through CuentaPorCobrarFacade.FotografiaEstadoCuenta. Enqueue writes the current date as the
 * job parameter under the system session. Execute stores the job's session and passes that session
 * id to the facade.
 */
namespace Miratix.Business.Credito
{
    using System;
    using System.Data;
    using Miratix.Kernel.Business;
    using Miratix.Kernel.Queue;
    using Miratix.Kernel.Security;
    using Miratix.Kernel.Search;
    using Miratix.Kernel.Tracing;
    using Miratix.Data;
    using System.Collections.Generic;
    using static Miratix.Kernel.Server;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    //Job para cálculo de CuentasPorCobrar para almacenar la fotografía del estado de cuenta del cliente.
    public class JobEstadosCuentaFotografia : IQueueable
    {

        //Tag del contador para el job  
        public const string TAG = "CREDIT_EDO_CTA_FOTO";

        /// <summary>
        /// Filled by Execute before FotografiaEstadoCuenta reads its SessionID.
        /// </summary>
        private SessionInfo Session;

        //Envia el job a la Queue para ser ejecutado
        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            try
            {
                Guid audit = Miratix.Kernel.Server.SystemSession.SessionID;

                JobService jobService = new JobService(audit, connection, transaction);

                JObject jArray = new JObject();
                jArray.Add("fecha", DateTime.Now.ToString("yyyy-MM-dd"));
                
                Job job = new Job();
                job.ReferenceDate = DateTime.Now;
                job.Parameters = JsonConvert.SerializeObject(jArray);
                // Timestamp to the minute followed by the schedule identity; unlike the
                // per-company jobs, no company id is added.
                job.Reference = DateTime.Now.ToString("yyyyMMddHHmm") + schedule.Identity;
                job.ScheduleDate = DateTimeOffset.Now;
                jobService.EnqueueJob(TAG, job);
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Non-business exceptions are wrapped with the job tag.
                throw new BusinessException("Error al encolar el job " + TAG, ex);
            }
        }

        //Execute del job
        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            Session = job.Session;
            FotografiaEstadoCuenta(job);
        }

        //Procedimiento para generar calculo y generacion de CxC
        private void FotografiaEstadoCuenta(Job job)
        {
            CuentaPorCobrarFacade cxcfacade = new CuentaPorCobrarFacade();
            // The snapshot date is the time of execution, so a job that runs late takes its
            // snapshot at that later moment.
            cxcfacade.FotografiaEstadoCuenta(Session.SessionID, DateTime.Now);
        }
    }
}
