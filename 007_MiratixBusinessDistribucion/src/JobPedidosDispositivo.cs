using System;
using System.Data;
using Miratix.Kernel.Queue;

namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// Trabajo de la cola con los pedidos descargados de un dispositivo (origen 36): PedidoService.EncolarPedidosDispositivo deja
    /// el JSON de los pedidos como parámetros, y PedidoFacade.CreateFromJson los vuelve a tasar, los guarda y los aplica.
    /// </summary>
    public class JobPedidosDispositivo : IQueueable
    {
        /// <summary>
        /// El trabajo no se programa solo: lo encola PedidoService.EncolarPedidosDispositivo con sus parámetros.
        /// </summary>
        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            throw new NotSupportedException();
        }

        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            new PedidoFacade().CreateFromJson(job.Session.SessionID, job.Parameters);
        }
    }
}
