/*
 * Queues one blocking job per company whose TipoBloqueoDeudores is not "N", and later runs each
 * queued job to block that company's debtors. Enqueue searches the companies under the system
 * session and builds a JSON parameter string with the date and company id for each one. Execute
 * copies the job's session into the Session field, then parses those parameters and hands them to
 * DeudorFacade.BloquearDeudores. Enqueue runs first and writes the parameters, and Execute reads
 * them back, so the two methods must agree on the "fecha" and "idEmpresa" keys.
 */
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

namespace Miratix.Business.Credito 
{
    //Job para bloqueo de deudores por antigüedad y contadores
    public class JobBloqueoDeudores : IQueueable
    {

        //Tag del contador para el job  
        public const string TAG = "CREDIT_DEUDORES_BLOCK";

        /// <summary>
        /// Set by Execute from the job; BloquearDeudores reads its SessionID, so it is only valid
        /// after Execute starts.
        /// </summary>
        private SessionInfo Session;

        //Envia el job a la Queue para ser ejecutado
        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            try
            {
                // Enqueue runs from the scheduler without a user session, so the system session id
                // is used for the search and for queuing.
                Guid audit = Miratix.Kernel.Server.SystemSession.SessionID;

                // Obtiene las empresas que implementan bloqueo de deudores
                EmpresaFacade empresaFacade = new EmpresaFacade();
                // With only one condition, any company whose TipoBloqueoDeudores equals "N" is
                // left out and gets no job.
                SearchConditionCollection searchCondition = new SearchConditionCollection();

                // Filtro de empresas en las que se invoca el job CREDIT_DEUDORES_BLOCK
                SearchCondition empresaBloqueoDeudores = new SearchCondition
                {
                    Field = "TipoBloqueoDeudores",
                    Operator = ConditionOperator.Diferente,
                    Value = "N",
                    ValueType = Type.GetType("string")

                };
                searchCondition.Add(empresaBloqueoDeudores);

                EventLog.WriteEntry("se va a traer las empresas que implementan bloqueo de deudores", EventLogType.Information);
                // An empty result queues nothing and does not raise an error.
                DataTable Table = empresaFacade.Search(audit, 1, searchCondition, new SortOrderCollection());

                // Por cada empresa se inserta un job en la tabla Queue
                foreach (DataRow row in Table.Rows)
                {
                    EventLog.WriteEntry("va a generar las colas", EventLogType.Information);

                    JobService jobService = new JobService(audit, connection, transaction);

                    // Date text in yyyy-MM-dd form and the integer company id; BloquearDeudores
                    // casts both back from these keys.
                    JObject jArray = new JObject();
                    jArray.Add("fecha", DateTime.Now.ToString("yyyy-MM-dd"));
                    jArray.Add("idEmpresa", (int)row["IdEmpresa"]);

                    Job job = new Job();
                    job.ReferenceDate = DateTime.Now;
                    job.Parameters = JsonConvert.SerializeObject(jArray);
                    // Minute-precision timestamp plus schedule identity plus company id, so jobs
                    // from one run differ by company.
                    job.Reference = DateTime.Now.ToString("yyyyMMddHHmm") + schedule.Identity + " Empresa:" + row["IdEmpresa"].ToString();
                    job.ScheduleDate = DateTimeOffset.Now;
                    jobService.EnqueueJob(TAG, job);

                    EventLog.WriteEntry("inserto las colas de la empresa", EventLogType.Information);
                }


            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other exception is wrapped with the job tag so the failing job type can be
                // identified.
                throw new BusinessException("Error al encolar el job " + TAG, ex);
            }
        }

        //Execute del job
        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            Session = job.Session;
            BloquearDeudores(job);
        }

        //Procedimiento para bloquear los deudores de la empresa indicada
        private void BloquearDeudores(Job job)
        {
            JObject jasonJob = JObject.Parse(job.Parameters);
            // The JToken string written as yyyy-MM-dd is parsed into a DateTime with no time part.
            DateTime fecha = (DateTime)jasonJob["fecha"];
            int idEmpresa = (int)jasonJob["idEmpresa"];

            DeudorFacade deudores = new DeudorFacade();
            deudores.BloquearDeudores(Session.SessionID, fecha, idEmpresa);
        }
    }
}
