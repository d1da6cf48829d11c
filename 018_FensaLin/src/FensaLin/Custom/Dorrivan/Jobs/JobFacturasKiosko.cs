/*
 * A queue job class with two stages. On each scheduled trigger, Enqueue places a FACTURAS_KIOSKO
 * job on the caller's connection and transaction under the system session. When that job runs,
 * Execute asks PedidoFacade to update the kiosk tickets without using the job, connection or
 * transaction it receives.
 */
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Net.Http.Headers;
using Chilkat;
using Microsoft.SqlServer.Server;
using Miratix.Kernel.Common;
using Miratix.Data;
using FensaLin.Custom;

namespace FensaLin.Custom.Dorrivan.Jobs
{
    class JobFacturasKiosko : IQueueable
    {

        /// <summary>
        /// Set from Server.SystemSession at the start of both methods. It carries nothing from
        /// Enqueue to Execute.
        /// </summary>
        SessionInfo Session;

        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            try
            {
                Session = Server.SystemSession;

                var jobService = new JobService(Session.SessionID, connection, transaction);
                // Reference joins the current time, to the minute, with the schedule identity.
                // Parameters is empty because Execute reads nothing from the job.
                var job = new Job
                {
                    ReferenceDate = DateTime.Now,
                    Parameters = "",
                    Reference = DateTime.Now.ToString("yyyyMMddHHmm") + schedule.Identity,
                    ScheduleDate = DateTimeOffset.Now,
                };

                jobService.EnqueueJob("FACTURAS_KIOSKO", job);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al programar la carga de información", ex);
            }
        }

        /// <summary>
        /// Any failure from the facade is rethrown as a BusinessException with the original as
        /// inner exception.
        /// </summary>
        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            try
            {
                Session = Server.SystemSession;
                
                PedidoFacade dev = new PedidoFacade();
                dev.ActualizarTicketKiosko(Session.SessionID);

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al pasar el ticket de Kiosko", ex);
            }
        }
    }
}
