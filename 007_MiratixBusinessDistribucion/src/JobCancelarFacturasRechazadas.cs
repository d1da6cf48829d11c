/*
 * Cancels the accounts receivable tied to rejected orders for one date, once per source database.
 * Cancelar reads the rejected orders from the source, first translating the job's branch into the
 * source's own branch id through the branch code when a branch is given. Then, on a connection to
 * the default database, each order without a discount has its receivable looked up and, if it is
 * active and eligible, cancelled in its own transaction. Recognized failure messages are written
 * per order to a log table, and all failures are summarized in one message to the requesting user.
 */
using System;
using System.Linq;
using System.Data;
using Newtonsoft.Json;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;
using Miratix.Business;
using Miratix.Business.Distribucion;
using Miratix.Business.Contabilidad;
using Miratix.Business.Credito;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Tracing;
using Miratix.Kernel.Notification;

namespace Miratix.Business.Distribucion
{
    public partial class JobCancelarFacturasRechazadas : IQueueable
    {
        /// <summary>
        /// Set by Execute; Cancelar uses the session id for every service it creates but opens its
        /// own connections instead of the job's connection and transaction.
        /// </summary>
        private SessionInfo Session;
        private IDbConnection Connection;
        private IDbTransaction Transaction;

        /// <summary>
        /// Deserialized from the job's JSON on every Cancelar call. IdSucursal 0 skips the branch
        /// translation, and 0 is then passed to the query as is. Fecha selects the orders by date,
        /// and IdUsuario receives the error summary.
        /// </summary>
        public class Parameters
        {
            public Int32 IdSucursal { get; set; }
            public DateTime Fecha { get; set; }
            public Int32 IdUsuario { get; set; }
        }

        /// <summary>
        /// Runs the whole cancellation pass once per source database, Zalteza first and Refresquera
        /// second; an exception from the first stops the second from running.
        /// </summary>
        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            this.Connection = connection;
            this.Transaction = transaction;
            this.Session = job.Session;

            Cancelar(job, "DorrivanZalteza");
            Cancelar(job, "DorrivanRefresquera");
        }

        /// <summary>
        /// Resolves the receivable id for an order through a scalar function inside the order's
        /// transaction, sending only the date part of fecha as its short date string. Cancelar
        /// treats an empty id together with the document-info error from GetDetail as an order
        /// whose receivable does not exist yet.
        /// </summary>
        private string IdCpC(string idPedido, DateTime fecha, IDbConnection connection, IDbTransaction transaction, string origen)
        {
            string id = string.Empty;

            var functionSql = new FunctionSQL("Sales", "fxCuentaPorCobrarIDbyIdPedidoDorrivan", connection, transaction);
            functionSql.Parameters.Add("@IdPedidoTit", DbType.String).Value = idPedido;
            functionSql.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha.ToShortDateString();
            functionSql.Parameters.Add("@origen", DbType.String).Value = origen;

            id = functionSql.GetScalar().ToString();

            return id;
        }

        /// <summary>
        /// Runs without a transaction, before the per-order transaction opens. The scalar is cast
        /// directly to bool, so a null or non-boolean result throws; because this call sits outside
        /// the per-order try, that exception ends the whole source through the outer catch.
        /// </summary>
        private bool ConDescuento(string idPedido, DateTime fecha, IDbConnection connection, string origen)
        {
            bool descuento;
            var functionSql = new FunctionSQL("Sales", "fxPedidosDorrivanDescuentosExists", connection);
            functionSql.Parameters.Add("@IdPedido", DbType.String).Value = idPedido;
            functionSql.Parameters.Add("@FechaPedido", DbType.DateTime).Value = fecha.ToShortDateString();
            functionSql.Parameters.Add("@Origen", DbType.String).Value = origen;
            descuento = (bool)functionSql.GetScalar();

            return descuento;
        }

        /// <summary>
        /// Works in three phases, each on its own connection: reading rejected orders from origen,
        /// processing them on the default database, and sending the error summary. Each phase wraps
        /// its failures in a BusinessException, so a failed phase skips the later ones for this
        /// origen.
        /// </summary>
        private void Cancelar(Job job, string origen)
        {
            var jobParams = JsonConvert.DeserializeObject<Parameters>(job.Parameters);
            DataTable dtable = new DataTable();
            string errores = string.Empty;

            IDbConnection con = null;
            try
            {

                int idSucursal = 0;

                // The source connection is closed in the finally block before any order is
                // processed; the rows stay in dtable.
                con = DataServices.OpenConnection(origen);

                // The job's branch id belongs to the default database, so it goes through the
                // branch code to the id that origen uses: a job branch 7 whose code maps to 42 in
                // origen queries with 42.
                if (jobParams.IdSucursal != 0)
                {
                    //Obtener el Id_sucursal DorrivanZalteza
                    SucursalInfo suc = new SucursalInfo();

                    string codigo;
                    using (var conn = DataServices.OpenConnection())
                    {
                        SucursalService sService = new SucursalService(Session.SessionID, conn);
                        sService.GetDetail(jobParams.IdSucursal, suc, false);
                        codigo = suc.Code;
                    }

                    //Obtener el id_sucursal  del origen indicado
                    var funSqlG = new FunctionSQL("dbo", "fxIdSucursalByCode", con);
                    funSqlG.Parameters.Add("@Codigo", DbType.String).Value = codigo;
                    // Cast directly to int, so a null result throws and is reported as a failure
                    // to read the rejected list.
                    idSucursal = (int)funSqlG.GetScalar();
                }

                var funSql = new FunctionSQL("Distribution", "fxPedidosRechazados", con);
                funSql.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                funSql.Parameters.Add("@Fecha", DbType.DateTime).Value = jobParams.Fecha.ToShortDateString();

                dtable = funSql.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener listado de facturas rechazadas. " + origen, ex);
            }
            finally
            {
                if (con != null) con.Dispose();
            }

            // Declared outside the loop so the catch can report the receivable; the three error
            // fields below are reset at the top of each row.
            var cxc = new CuentaPorCobrarInfo();
            string idpedido = string.Empty;
            string idpedidoError = string.Empty;
            string idcPCError = string.Empty;
            string Msj_error = string.Empty;

            IDbConnection conexionPedidos = null;
            try
            {
                var conn = conexionPedidos = DataServices.OpenConnection();

                foreach (DataRow row in dtable.Rows)
                {
                    // Cleared for each row, so an error log row is written only for the order that
                    // just failed with a recognized message.
                    idpedidoError = string.Empty;
                    idcPCError = string.Empty;
                    Msj_error = string.Empty;

                    ////Verificar que no tenga descuento antes de continuar
                    if (!ConDescuento(row["IdPedidoTit"].ToString(), (DateTime)row["Fecha"], conn, origen))
                    {
                        // One transaction per order: the lookup, the cancellations, the credit
                        // procedure and the log insert commit together, and a failure in any of
                        // them rolls back only that order's earlier steps.
                        var transaction = conn.BeginTransaction();
                        string idcpc = string.Empty;
                        try
                        {
                            var cService = new CuentaPorCobrarService(Session.SessionID, conn, transaction);

                            idpedido = row["IdPedidoTit"].ToString();
                            var fecha = (DateTime)row["Fecha"];
                            var fechaCobro = (DateTime)row["FechaCobro"];
                            var total = (decimal)row["Total"];
                            var totalcant = (decimal)row["TotalCantidad"];
                            var rechazo = (decimal)row["Rechazo"];

                            idcpc = IdCpC(idpedido, fecha, conn, transaction, origen);
                            cxc = cService.GetDetail(idcpc);
                            var totalx = cxc.Total;

                            bool continuar = true;

                            // For rejected orders the receivable is cancelled only when its total
                            // differs from the order total by more than 1, or when both are zero.
                            // An order of 500 against a receivable of 500 differs by 0, so nothing
                            // is cancelled but the transaction still commits; 300 against 500
                            // differs by 200 and goes ahead. With rechazo 0 or less the check is
                            // skipped.
                            if (rechazo > 0)
                            {
                                continuar = (Math.Abs(total - totalx) > 1) | ((total == 0) & (totalx == 0));
                            }

                            // Only active receivables are cancelled; for any other status the
                            // transaction commits with no writes.
                            if ((cxc.Status == DocumentStatus.ACTIVO) & (continuar))
                            {
                                var compService = new ComprobanteCancelacionService(Session.SessionID, conn, transaction);

                                // The voucher cancellation is skipped when IdComprobanteTit is
                                // blank, and Trim makes an id of only spaces count as blank.
                                if (cxc.IdComprobanteTit.Trim() != string.Empty)
                                    compService.CancelarComprobante(cxc.IdComprobanteTit, "", cxc.FechaSys);

                                cService.CancelarAplicado(cxc, fechaCobro);

                                cService.Deactivate(cxc.Identity);

                                // Payment condition "C" runs the credit-side procedure with the
                                // receivable's reference document and date; every other condition
                                // skips it.
                                if (cxc.CondicionesPago == "C")
                                {
                                    var spCredito = new StoredProcedure("Credit", "DocumnetosDorrivanCNL", conn, transaction);
                                    {
                                        spCredito.Parameters.Add("@IdPedidoTit", DbType.String).Value = cxc.IdDocumentoRef;
                                        spCredito.Parameters.Add("@Fecha", DbType.DateTime).Value = cxc.FechaDocumentoRef;
                                        spCredito.Parameters.Add("@Origen", DbType.String).Value = origen;
                                        spCredito.Execute();
                                    };
                                }

                                // Records the cancellation for this order and origen in the same
                                // transaction, so the record is rolled back with everything else
                                // on failure.
                                var spEnvio = new StoredProcedure("Distribution", "CancelacionesLogINS", conn, transaction);
                                {
                                    spEnvio.Parameters.Add("@IdPedidoDorrivan", DbType.String).Value = idpedido;
                                    spEnvio.Parameters.Add("@Origen", DbType.String).Value = origen;
                                    spEnvio.Execute();
                                };
                            }


                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            // ex.ToString() includes inner exceptions and the stack trace, so the
                            // text checks here search the whole chain. The event log is skipped
                            // only for the no-receivable-yet case: the document-info message
                            // together with an empty idcpc.
                            if (!((ex.ToString().Contains("Error al obtener información del documento:")) & (idcpc == string.Empty))) EventLog.WriteEntry("Error:" + origen + " CuentaPorCobrar:" + idcpc + "  Pedido: " + idpedido + " " + ex.ToString(), EventLogType.Error, "Monitoreo Cancelacion Rechazos");

                            // Every failed order goes into the summary, recognized or not, and the
                            // text keeps a trailing comma.
                            errores = errores + " Pedido: " + idpedido + " Cuenta por cobrar: " + cxc.Identity + " - UUID: " + cxc.UUID + ",";

                            // The four checks are independent, so when the text matches several,
                            // the last match sets Msj_error. A failure that matches none leaves
                            // idpedidoError empty and gets no log row.
                            if ((ex.ToString().Contains("Error al obtener información del documento:")) & (idcpc == string.Empty))
                            {
                                idpedidoError = idpedido;
                                idcPCError = idcpc;
                                Msj_error = "El pedido aún no tiene CxC generada";
                            }

                            if (ex.ToString().Contains("El comprobante requiere aprobación de cancelación"))
                            {
                                idpedidoError = idpedido;
                                idcPCError = idcpc;
                                Msj_error = "El comprobante requiere aprobación de cancelación";
                            }

                            if (ex.ToString().Contains("El documento de Cuenta por Cobrar ya tiene cobros realizados"))
                            {
                                idpedidoError = idpedido;
                                idcPCError = idcpc;
                                Msj_error = "El documento de Cuenta por Cobrar ya tiene cobros realizados";
                            }

                            if (ex.ToString().Contains("Se agotó el tiempo de espera de ejecución"))
                            {
                                idpedidoError = idpedido;
                                idcPCError = idcpc;
                                Msj_error = "Se agotó el tiempo de espera de ejecución";
                            }

                            // Rollback comes after classification; if it throws, the exception
                            // leaves the loop through the outer catch.
                            transaction.Rollback();
                        }
                    }

                    // Written in a separate transaction after the order's own transaction has
                    // ended, so the error row survives the rollback of the cancellation.
                    if (idpedidoError != string.Empty)
                    {
                        var transaction = conn.BeginTransaction();
                        try
                        {
                            var spEnvio = new StoredProcedure("Distribution", "CancelacionesLogErrorINS", conn, transaction);

                            spEnvio.Parameters.Add("@IdPedidoDorrivan", DbType.String).Value = idpedidoError;
                            spEnvio.Parameters.Add("@MsgError", DbType.String).Value = Msj_error;
                            spEnvio.Parameters.Add("@Origen", DbType.String).Value = origen;
                            spEnvio.Execute();

                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            // Rewrapped again by the outer catch, so a failed log write stops the
                            // remaining orders and the summary message for this origen.
                            throw new BusinessException("Error al guardad log de errores", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Everything that escapes the row loop, including discount-check and log-write
                // failures, is reported under this message.
                throw new BusinessException("Error de conexión", ex);
            }
            finally
            {
                if (conexionPedidos != null) conexionPedidos.Dispose();
            }

            // Sent only when at least one order failed; the message carries the job's branch id as
            // its reference and goes to IdUsuario.
            if (errores != string.Empty)
            {
                IDbConnection conn = null;
                try
                {
                    conn = DataServices.OpenConnection();
                    IDbTransaction transaction = conn.BeginTransaction();

                    MessageInfo message = new MessageInfo
                    {
                        Asunto = "Errores al cancelar facturas " + origen,
                        Mensaje = "Facturas " + errores,
                        LinkReferencia = "/distribution/cancelar-facturas",
                        IdReferencia = jobParams.IdSucursal,
                        Tipo = "I",
                        Remitente = "Cancelacion",
                        ReferenciaRemitente = string.Empty
                    };

                    var mService = new MessageService(Session.SessionID, conn, transaction);
                    mService.Send("DIST_CANCEL_FAC_RECH", message, jobParams.IdUsuario);

                    // The message commits in its own transaction on a new default connection,
                    // which is disposed in the finally block.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Error al enviar mensaje", ex);
                }
                finally
                {
                    if (conn != null) conn.Dispose();
                }
            }
        }
    }
}
