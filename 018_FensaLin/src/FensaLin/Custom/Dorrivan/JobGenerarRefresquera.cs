/*
 * Runs order generation twice on the same parameters after clearing the server cache. The
 * anticipated pass uses the given date and the regular pass uses one day earlier. A failure in the
 * first pass skips the second.
 */
using System;
using System.Data;

using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Tracing;
using static Miratix.Kernel.Server;
namespace FensaLin.Custom.Dorrivan
{
    public class JobGenerarRefresquera : JobGenerar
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
