/*
 * Queue job that imports the vouchers linked to one accounting policy. It reads its parameters
 * from the job's JSON and passes them to PolizaComprobanteFacade, which opens its own connections.
 * Scheduling through Enqueue is not supported.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Newtonsoft.Json;

namespace Lorlerel.Custom
{
    public class JobPolizaComprobante:IQueueable 
    {
        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            throw new NotSupportedException();
        }

        public class Parameters
        {
            public string IdPolizaTit { get; set; }
            public DateTime Fecha { get; set; }
            public string Origen { get; set; }
            public int IdSucursal { get; set; }
        }

        public virtual void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            try
            {
                Parameters queueParameters = JsonConvert.DeserializeObject<Parameters>(job.Parameters);
                PolizaComprobanteFacade polizaComprobanteFacade = new PolizaComprobanteFacade();
                // IdSucursal is passed as the facade's idEmpresa, which selects the company's
                // digital store directory.
                polizaComprobanteFacade.ImportarComprobante(job.Session.SessionID, queueParameters.IdPolizaTit, queueParameters.Fecha, queueParameters.Origen, queueParameters.IdSucursal);
            }
            catch(Exception ex)
            {
                throw new BusinessException("Error al importar los comprobantes ", ex);
            }
        }
    }
}
