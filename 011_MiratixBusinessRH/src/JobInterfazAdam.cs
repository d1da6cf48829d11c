/*
 * Runs a queued job that loads an InterfazAdam record by the integer id held in the job's
 * Parameters, then passes that record's details and IdEmpresaAdam to InterfazarIncidencias.
 * Enqueue throws NotSupportedException, so this type cannot create jobs from a schedule.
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
    public class JobInterfazAdam : IQueueable
    {
        public const string TAG = "RH_INTERFAZ_ADAM";
        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            throw new NotSupportedException();
        }

        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            try
            {
                var interfazAdam = new InterfazAdamInfo();
                var interfazAdamSvc = new InterfazAdamFacade();
                // Convert.ToInt32 throws on non-numeric Parameters. That exception, like any other
                // here, is wrapped in a BusinessException.
                interfazAdam = interfazAdamSvc.GetDetail(job.Session.SessionID, Convert.ToInt32(job.Parameters));
                interfazAdamSvc.InterfazarIncidencias(job.Session.SessionID, interfazAdam.Details, interfazAdam.IdEmpresaAdam);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al procesar la evaluación del kardex", ex);
            }
        }

    }
}
