/*
 * Stamps a branch's orders for one date as a queued job, and is the base for jobs that override
 * the empty Execute and choose the anticipada flag. TimbrarPedido parses the job's JSON
 * parameters, opens its own connection into the Connetion field and calls the order facade once.
 * On failure it sends a TIMB_PEDIDO_DORRIVAN notification on that connection and rethrows. The
 * connection is closed in every case.
 */
using System;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Business;
using Miratix.Kernel.Notification;
using static Miratix.Kernel.Server;
using Miratix.Kernel.Tracing;
using System.Data;
using Miratix.Data;
using Miratix.Business.Distribucion;
using Newtonsoft.Json.Linq;
using System.Globalization;
namespace FensaLin.Custom.Dorrivan
{
    public class JobTimbar : IQueueable
    {
        private IDbConnection Connetion = null;
        private IDbTransaction Transaction = null;


        public virtual void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
        }

        /// <summary>
        /// Este job sólo se ejecuta desde entradas ya encoladas (sus parámetros los pone quien lo encola), no se programa.
        /// </summary>
        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            throw new BusinessException("Method not supported");
        }

        public void TimbrarPedido(Job job, IDbConnection connection, IDbTransaction transaction, bool anticipada )
        {
            try
            {
                Connetion = DataServices.OpenConnection();
                //- Datos del Objeto Pedido
                JObject data = JObject.Parse(job.Parameters);
                // Every key, idSucursal and imprimir included, must be present and parse.
                // Otherwise the job fails before stamping and before the notification path. fecha
                // must match yyyy-MM-dd exactly.
                int idSucursal = int.Parse(data["idSucursal"].ToString());
                string sucursal = data["sucursal"].ToString(); 
                DateTime fecha = DateTime.ParseExact(data["fecha"].ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                string origen = data["origen"].ToString();
                bool imprimir = bool.Parse(data["imprimir"].ToString());


                try
                {
                    EventLog.WriteEntry("Iniciando proceso de timbrado  [Parametros " + job.Parameters + "]", EventLogType.Information);

                    PedidoFacade tService = new PedidoFacade();
                    // Only the job's session, the branch code, the date, the anticipada flag and
                    // origen reach the facade.
                    tService.TimbrarPedidos(
                        job.Session.SessionID,
                        fecha,
                        sucursal,
                        anticipada,
                        origen
                    );

                    EventLog.WriteEntry("Finalizando proceso de timbrado  [Parametros " + job.Parameters + "]", EventLogType.Information);

                }
                catch (Exception ex)
                {
                    // The notification carries the full exception text and the job ID as its
                    // reference. If sending fails, that exception replaces the stamping error.
                    MessageInfo message = new MessageInfo();
                    message.Asunto = "Timbrado de pedidos dorrivan";
                    message.Mensaje = "Error en el timbrado de pedidos de dorrivan.\r\n" + ex.ToString();
                    message.LinkReferencia = "/custom/zalteza/credit/importarPedidos/";
                    message.IdReferencia = job.ID;
                    message.Tipo = "E";
                    message.Remitente = "TIMBRADO PEDIDOS";
                    message.ReferenciaRemitente = string.Empty;
                    MessageService messageService = new MessageService(job.Session.SessionID, Connetion, Transaction);
                    messageService.Send("TIMB_PEDIDO_DORRIVAN", message);
                    throw new BusinessException("Error en el proceso de timbrado de pedidos.", ex);
                }


            }
            catch(Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closes the connection opened at the top whether stamping succeeded, failed or
                // the notification threw.
                DataServices.CloseConnection(Connetion);
            }

        }
    }
}
