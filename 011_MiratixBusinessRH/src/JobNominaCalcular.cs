/*
 * Runs queued nómina jobs. Their Parameters are a JSON object with "idNomina" and "proceso", and
 * the job dispatches to NominaFacade under the job's session. Enqueue throws
 * NotSupportedException, so schedules cannot produce these jobs through this type.
 */
using Miratix.Kernel.Queue;

using System;
using static Miratix.Kernel.Server;
using Miratix.Kernel.Business;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Miratix.Business.RH
{
    public class JobNominaCalcular : IQueueable
    {
        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            JObject jobInfo = JObject.Parse(job.Parameters);
            // Both keys must be present: a missing key makes the JObject indexer return null, and
            // ToString then throws. The proceso comparison below is case-sensitive.
            string idNomina = jobInfo["idNomina"].ToString();
            string proceso = jobInfo["proceso"].ToString();

            // "Calcular" triggers a calculation and "Timbrar" stamps the run's receipts. Other
            // process values complete without action.
            if(proceso == "Calcular")
            {
                var nomina = new NominaFacade();
                nomina.CalcularNomina(job.Session.SessionID, idNomina);
            }
            else if (proceso == "Timbrar")
            {
                var nomina = new NominaFacade();
                nomina.TimbrarNomina(job.Session.SessionID, idNomina);
            }
        }

        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            throw new NotSupportedException();
        }
    }
}
