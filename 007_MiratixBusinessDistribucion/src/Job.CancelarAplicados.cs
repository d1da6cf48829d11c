/*
 * Cancels a batch of receivables that a database function lists, and reports any rows that fail to
 * the user named in the job parameters. Execute stores the job's session, then Cancelar reads the
 * list on a short-lived connection of its own. Each row is processed in its own transaction on a
 * second connection, so a failure rolls back only that row and the loop goes on. Failed rows are
 * logged and collected into one text. If that text is not empty, a message is sent in a separate
 * transaction and the job ends with an exception.
 */
using System;
using System.Data;

using Miratix.Kernel.Queue;
using Miratix.Kernel.Common;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Notification;
using Miratix.Kernel.Security;
using Miratix.Business.Credito;
using Miratix.Business.RH;
using Newtonsoft.Json;
using Miratix.Kernel.Tracing;

namespace Miratix.Business.Distribucion
{
    public class JobCancelarFacturasLote : IQueueable
    {
        /// <summary>
        /// Set by Execute before Cancelar runs; every service built in Cancelar takes its SessionID
        /// from here.
        /// </summary>
        private SessionInfo Session;
        private IDbConnection Connection;
        private IDbTransaction Transaction;

        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
        }

        /// <summary>
        /// Fields must be assigned before Cancelar, because Cancelar reads Session when it builds
        /// its services.
        /// </summary>
        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            this.Connection = connection;
            this.Transaction = transaction;
            this.Session = job.Session;
            Cancelar(job);
        }

        private void Cancelar(Job job)
        {
            // job.Parameters holds JSON in the shape of the nested Parameters class; IdUsuario is
            // used only in the error branch, as the message reference and recipient.
            JobCancelarFacturasLote.Parameters parametros = JsonConvert.DeserializeObject<JobCancelarFacturasLote.Parameters>(job.Parameters);
            DataTable results = new DataTable();
            string errorFacturas = string.Empty;
            IDbConnection connectionE = null;
            try
            {
                // The list is read on a separate connection rather than the job's transaction; the
                // finally block closes it even if the function fails, and a failure here aborts
                // the job before any row is touched.
                connectionE = DataServices.OpenConnection();
                FunctionSQL function = new FunctionSQL("Distribution", "fxFacturasCancelarLoteLST", connectionE);
                results = function.GetTable();
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al obtener listado de facturas rechazadas LOTE. ", exc);
            }
            finally
            {
                DataServices.CloseConnection(connectionE);
            }

            CuentaPorCobrarInfo cxc = new CuentaPorCobrarInfo();
            string Identificador = string.Empty;
            try
            {
                // One connection is shared by all rows, but each row opens its own transaction on
                // it.
                IDbConnection connection2 = DataServices.OpenConnection();
                foreach (DataRow row in results.Rows)
                {
                    IDbTransaction txn = connection2.BeginTransaction();
                    try
                    {
                        CuentaPorCobrarService service = new CuentaPorCobrarService(Session.SessionID, connection2, txn);
                        Identificador = row["IdPedidoTit"].ToString();
                        DateTime fecha = (DateTime)row["Fecha"];
                        string identity = row["IdCuentaPorCobrar"].ToString();
                        // The detail is loaded first, then cancelled, has its application
                        // cancelled and is deactivated, all inside txn, so a failure at any step
                        // undoes the earlier steps for this row.
                        cxc = service.GetDetail(identity);
                        service.FacturaCancelar(cxc);
                        service.CancelarAplicado(cxc);
                        service.Deactivate(cxc.Identity);

                        // The extra stored procedure runs only when CondicionesPago is "C" and the
                        // branch found in cache has IdCompany 1; it receives the receivable's
                        // referenced document id and date and a fixed origin text, inside the same
                        // row transaction.
                        if (cxc.CondicionesPago == "C")
                        {
                            SucursalService sucService = new SucursalService(Session.SessionID, connection2, txn);
                            SucursalInfo suc = sucService.GetDetailFromCache(cxc.IdSucursal);
                            if (suc.IdCompany == 1)
                            {
                                StoredProcedure SPUpd = new StoredProcedure("Credit", "DocumnetosDorrivanCNL", connection2, txn);
                                SPUpd.Parameters.Add("@IdPedidoTit", System.Data.DbType.String).Value = cxc.IdDocumentoRef;
                                SPUpd.Parameters.Add("@Fecha", System.Data.DbType.DateTime).Value = cxc.FechaDocumentoRef;
                                SPUpd.Parameters.Add("@Origen", System.Data.DbType.String).Value = "DorrivanZalteza";
                                SPUpd.Execute();
                            }
                        }

                        // Commit happens only after every step for the row has succeeded.
                        txn.Commit();
                    }
                    catch (Exception exc)
                    {
                        // The exception is not rethrown, so later rows are still processed; the
                        // identity and UUID come from whatever cxc holds at that moment. Example:
                        // two failing rows give " Cuenta por cobrar: A - UUID: U1, Cuenta por
                        // cobrar: B - UUID: U2,".
                        EventLog.WriteEntry("Error: " + exc.ToString(), EventLogType.Error, "Monitoreo Cancelacion Lote");
                        errorFacturas += " Cuenta por cobrar: " + cxc.Identity +" - UUID: "+cxc.UUID+",";
                        txn.Rollback();
                    }
                }
                DataServices.CloseConnection(connection2);
            }
            catch (Exception exc)
            {
                // Exceptions that escape the per-row handler, such as opening the connection or
                // beginning a transaction, surface with this message.
                throw new BusinessException("Error de conexión", exc);
            }
            // A non-empty text means at least one row was rolled back.
            if (errorFacturas != string.Empty)
            {
                try
                {
                    // The message uses a fresh connection and transaction, so it commits
                    // independently of the row work.
                    IDbConnection connection2 = DataServices.OpenConnection();
                    IDbTransaction txn = connection2.BeginTransaction();

                    MessageInfo message = new MessageInfo();
                    message.Asunto = "Errores al cancelar facturas LOTE ";
                    message.Mensaje = "Facturas " + errorFacturas;
                    message.LinkReferencia = "/distribution/cancelar-facturas-LOTE";
                    message.IdReferencia = parametros.IdUsuario;
                    message.Tipo = "I";
                    message.Remitente = "Cancelacion";
                    message.ReferenciaRemitente = string.Empty;

                    MessageService msgsrvc = new MessageService(Session.SessionID, connection2, txn);
                    msgsrvc.Send("DIST_CANCEL_FAC_LOTE", message, parametros.IdUsuario);
                    txn.Commit();
                    DataServices.CloseConnection(connection2);
                }
                catch (Exception exc)
                {
                    throw new BusinessException("Error al enviar mensaje", exc);
                }
                // Even after the message is sent successfully, the job ends with an exception
                // whenever any row failed; if sending fails, "Error al enviar mensaje" is thrown
                // instead.
                throw new BusinessException("Error en la cancelación de facturas LOTE.");
            }
        }

        /// <summary>
        /// Target of the JSON deserialization in Cancelar; the parameterless constructor lets the
        /// deserializer create it.
        /// </summary>
        public class Parameters
        {
            public DateTime Fecha { get; set; }
            public int IdUsuario { get; set; }

            public Parameters() { }
        }
    }
}
