/*
 * Queued job that downloads an EFO list from a configured URL and hands the raw text to
 * ListaNegraFacade. Enqueue schedules it under the literal tag ACCOUNTING_EFO_DOWNLOAD with empty
 * parameters. Execute stores the job's session in a field, and DescargarListadoEFO then fetches
 * the text and calls ListaNegraJob with that session's ID.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;
using static Miratix.Kernel.Server;
using System;
using System.Data;
using System.Data.SqlClient;


namespace Miratix.Business.Contabilidad
{
    internal class JobEFODownloader : IQueueable 
    {

        SessionInfo Session;

        #region Encolar Job

        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            try
            {
                var sessionID = SystemSession.SessionID;
                JobService jobService = new JobService(sessionID, connection, transaction);

                Job job = new Job()
                {
                    ReferenceDate = DateTime.Now,
                    Parameters = string.Empty,
                    Reference = DateTime.Now.ToString("yyyyMMddHHmm") + schedule.Identity,
                    ScheduleDate = DateTimeOffset.Now
                };

                jobService.EnqueueJob("ACCOUNTING_EFO_DOWNLOAD", job);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al programar la carga de información", ex);
            }
        }

        #endregion

        #region Interface Members

        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            // Session must be set first because DescargarListadoEFO reads it. Called on its own
            // with no session, that method fails with a null reference, which is reported as its
            // BusinessException. The connection and transaction are not used.
            Session = job.Session;
            DescargarListadoEFO();
        }


        public void DescargarListadoEFO()
        {
            try
            {
                //Descargar lista EFO

                string Body;
                // The URL comes from key UrlEFOS under Configuracion/Contabilidad/EFO. The whole
                // response body is read into one string before being passed on.
                string UrlEFOS = Configuration.GetValue("Configuracion/Contabilidad/EFO", "UrlEFOS");

                System.Net.WebClient NetTmp = new System.Net.WebClient();
                Body = NetTmp.DownloadString(UrlEFOS);

                ListaNegraFacade listaNegraFacade = new ListaNegraFacade();
                listaNegraFacade.ListaNegraJob(Session.SessionID, Body, 1, 1);

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al Descargar la lista de EFOS", ex);
            }
        }

        #endregion Interface Members
    }


}
