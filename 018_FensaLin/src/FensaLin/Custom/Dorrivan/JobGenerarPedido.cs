/*
 * Generates receivables for specific orders carried in the job's JSON parameters, with one facade
 * call per order in array order. The parameters hold Origen and a Pedidos array whose entries need
 * IdPedidoTit, Fecha, codigoSucursal, idSucursal and regenerar.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Globalization;
using static Miratix.Business.Distribucion.PedidoService;

namespace FensaLin.Custom.Dorrivan
{
    public class JobGenerarPedido : IQueueable
    {

        /// <summary>
        /// Este job sólo se ejecuta desde entradas ya encoladas (sus parámetros los pone quien lo encola), no se programa.
        /// </summary>
        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            throw new BusinessException("Method not supported");
        }

        //-- Ejecutar job
        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            try
            {
                const string formato = "yyyy-MM-dd";

                JObject data = JObject.Parse(job.Parameters);
                string origen = data["Origen"].ToString();
                JArray pedidos = (JArray)data["Pedidos"];

                foreach (JToken _pedido in pedidos)
                {
                    JObject item = (JObject)_pedido;

                    string pedido = item["IdPedidoTit"].ToString();
                    // Fecha must match yyyy-MM-dd exactly, or a FormatException stops the job. The
                    // facade does not receive this parsed value; it gets a fixed date built in the
                    // call instead.
                    DateTime fecha = DateTime.ParseExact(item["Fecha"].ToString(), formato, CultureInfo.InvariantCulture);
                    String sucursal = item["codigoSucursal"].ToString();
                    // The explicit casts throw when idSucursal or regenerar is missing from the
                    // entry, which stops the job at that order.
                    int idSucursal = (int) item["idSucursal"];

                    bool regenerar = (bool)item["regenerar"];

                    PedidoFacade facade = new PedidoFacade();

                    PedidoFacade tService = new PedidoFacade();
                    tService.GenerarCxCPedido(
                        job.Session.SessionID,
                        pedido,
                        sucursal, 
                        idSucursal, 
                        origen, 
                        new DateTime(1970, 1, 1),
                        true,
                        regenerar, false, true,
                        null
                    );
                }
            }
            catch (Exception ex)
            {
                // The first failing order aborts the rest, and orders already handled are not
                // undone here. The message identifies the job by its ID, not the failing entry.
                throw new BusinessException("Ocurrió un problema la procesar el job " + job.ID, ex);
            }
        }
    }
}
