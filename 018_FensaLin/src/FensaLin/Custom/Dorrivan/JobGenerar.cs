/*
 * Generates receivable orders for every branch of a company from a queued job's JSON parameters,
 * and is the base for jobs that override the empty Execute. GenerarPedido opens a connection into
 * the Connetion field, and LoadSucursales reads through that field, so LoadSucursales must only
 * run after the connection is open. For each branch row it calls the order facade. On anticipated
 * runs with printing requested, it also prints two CFDI batches. The first failure in the branch
 * loop sends a notification and aborts the remaining branches.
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
using Newtonsoft.Json;
namespace FensaLin.Custom.Dorrivan
{
    public class JobGenerar : IQueueable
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

        /// <summary>
        /// Expected parameters are idEmpresa (integer), fecha (exactly yyyy-MM-dd), regenerar and
        /// imprimir (text accepted by bool.Parse) and origen. A missing key or a bad format throws
        /// before any branch is processed.
        /// </summary>
        public void GenerarPedido(Job job, IDbConnection connection, IDbTransaction transaction, bool anticipada)
        {
            try
            {
                Connetion = DataServices.OpenConnection();
                //- Datos del Objeto Pedido
                JObject data = JObject.Parse(job.Parameters);
                int idEmpresa = int.Parse(data["idEmpresa"].ToString());
                // On regular runs the parsed day moves back by one before use, so the 1st becomes
                // the last day of the previous month; anticipated runs keep the day as given.
                DateTime fecha = DateTime.ParseExact(data["fecha"].ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                bool regenerar = bool.Parse(data["regenerar"].ToString());
                String origen = data["origen"].ToString();
                bool imprimir = bool.Parse(data["imprimir"].ToString());

                //-- Se determina el rango dependiendo si se indica pedido anticipado o regular
                if (!anticipada) fecha = fecha.AddDays(-1);


                // Branch rows must carry IdSucursal as a boxed int, since it is cast directly, and
                // a Codigo value. An empty table means no generation and no error.
                DataTable tbl = LoadSucursales(idEmpresa);



                try
                {

                    //-- Procesar todas las solicitudes por sucursal
                    foreach (DataRow item in tbl.Rows)
                    {
                        EventLog.WriteEntry("Iniciando proceso de generación  [Suc. " + (int)item["IdSucursal"] + " Parametros " + job.Parameters + "]", EventLogType.Information);


                        PedidoFacade tService = new PedidoFacade();
                        // Each branch gets a fresh facade and receives a null order identifier,
                        // the branch code and id, origen and the possibly shifted fecha. regenerar
                        // comes from the parameters and anticipada from the caller.
                        tService.GenerarCxCPedido(
                            job.Session.SessionID,
                            null,
                            item["Codigo"].ToString(),
                            (int)item["IdSucursal"],
                            origen,
                            fecha,
                            true,
                            regenerar, anticipada, false,
                            null
                        );

                        EventLog.WriteEntry("Finalizando proceso de generación  [Suc. " + (int)item["IdSucursal"] + " Parametros " + job.Parameters + "]", EventLogType.Information);

                        // The non-short-circuit & on two bools gives the same result as &&:
                        // printing runs only when both are true, which never happens on the
                        // regular pass.
                        if (imprimir & anticipada)
                        {
                            try
                            {
                                ClienteFacade oClienteService = new ClienteFacade();
                                oClienteService.GenerarImpresionLoteCFDI(job.Session.SessionID, fecha, (int)item["IdSucursal"], string.Empty, "C");
                                oClienteService.GenerarImpresionLoteCFDI(job.Session.SessionID, fecha, (int)item["IdSucursal"], string.Empty, "E");
                            }
                            catch (Exception exImpresion)
                            {
                                // A print failure is only logged as a warning, so the branch
                                // counts as done and the loop moves on to the next branch.
                                EventLog.WriteEntry("No se logro generar el lote de impresión [Suc. " + (int)item["IdSucursal"] + " Origen " + origen + "] " + exImpresion.ToString(), EventLogType.Warning);
                            }
                        }

                    }

                }
                catch (Exception ex)
                {
                    // The notification is sent on the connection opened above before rethrowing.
                    // If Send itself throws, that exception replaces the original one.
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
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on both success and failure, so the connection opened at the top is closed
                // even when the notification path throws.
                DataServices.CloseConnection(Connetion);
            }

        }

        public DataTable LoadSucursales(int idEmpresa)
        {
            try
            {
                // Calls dbo.fxSucursalesEmpresa with the company id. BusinessExceptions pass
                // through unchanged; anything else is wrapped with a branch-query message.
                FunctionSQL fnSQL = new FunctionSQL("dbo", "fxSucursalesEmpresa", Connetion, Transaction);
                fnSQL.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;

                return fnSQL.GetTable();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema en la consulta de sucursales", ex);
            }
        }
    }
}
