/*
 * Runs order generation twice on the same parameters after clearing the server cache. The first
 * pass is anticipated and uses the given date; the second is regular and uses one day earlier. A
 * cache failure is only logged, but a failure in the first pass skips the second.
 */
using System;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Business;
using Miratix.Business.Distribucion;
using Miratix.Kernel.Notification;
using static Miratix.Kernel.Server;
using Miratix.Kernel.Tracing;
using System.Data;

namespace FensaLin.Custom.Dorrivan
{
    public class JobGenerarEmbotelladora : JobGenerar
    {
        public override void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {

            try
            {
                Cache.Clear();
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("Error al limpiar caché.\r\n" + ex.ToString(), EventLogType.Warning);
            }        

            //-- Procesar solicitudes de artículos
            GenerarPedido(job, connection, transaction, true);

            //-- Procesar solicitudes de artículos para regular cxc
            GenerarPedido(job, connection, transaction, false);
        }
    }
}
