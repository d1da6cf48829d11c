/*
 * Moves sales orders and balances from the Dorrivan databases into accounts receivable on the
 * default connection, and offers lookups, cancellation, stamping and printing around them. The
 * Dorrivan databases are reached through the named connections DorrivanZalteza,
 * DorrivanRefresquera and DorrivanTijuana, or through an origen name. Most public methods open the
 * inherited Connection, and a Transaction when they write, build services on that pair and close
 * the connection in finally. Services therefore must be recreated whenever either member changes.
 * Import paths read rows from a source connection, translate them with
 * PedidoService.TraducirPedidos and save each cuenta por cobrar in its own transaction.
 * RecalcularDetalleCXC rebuilds detail lines and their IVA and IEPS taxes from one order and is
 * shared by both recalculation routines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Business.Credito;
using Miratix.Business.Ventas;
using Miratix.Business.Contabilidad;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Kernel.Tracing;
using Miratix.Business.Distribucion;
using System.Threading.Tasks;
using CobranzaInfo = Miratix.Business.Credito.CobranzaInfo;
using CobranzaService = Miratix.Business.Credito.CobranzaService;
using FormaPagoInfo = Miratix.Business.Credito.FormaPagoInfo;
using FormaPagoService = Miratix.Business.Credito.FormaPagoService;

namespace FensaLin.Custom.Dorrivan
{
    /// <summary>
    /// Facade whose methods share the inherited Connection and Transaction members plus
    /// ConnectionDorrivan as instance state. Two calls overlapping on one instance would overwrite
    /// each other's connection and transaction. Only the tasks started in TimbrarPedidos(sessionID,
    /// origen, pedidos) stay off these members, because each task opens its own connection.
    /// </summary>
    public class PedidoFacade : Miratix.Kernel.Facade
    {
        /// <summary>
        /// Source connection used by ImportarSaldos and ImportarSaldosRecalcular. It is chosen by
        /// company id: 8 opens DorrivanRefresquera, 1 opens DorrivanZalteza and any other value
        /// opens DorrivanTijuana.
        /// </summary>
        IDbConnection ConnectionDorrivan;

        private static string EscapeSql(string value)
        {
            // Doubles every single quote so the value can be placed inside a '...' literal in the
            // string-built SQL below. For example, O'Neil becomes O''Neil. A null input is
            // returned as null, and string.Format then writes it as empty text.
            return value == null ? value : value.Replace("'", "''");
        }

        #region Migración
        /// <summary>
        /// Creates one applied cuenta por cobrar, with an optional abono, for each pending balance
        /// row of the source view. Rows that are already imported, or whose customer is unknown,
        /// are skipped. Each row is saved in its own transaction on the default connection, so one
        /// bad row is logged and does not undo the others. The returned table is the local result
        /// variable.
        /// </summary>
        public DataTable ImportarSaldos(Guid sessionID, int IdEmpresa)
        {
            CuentaPorCobrarInfo cuentaPorCobrar;
            CuentaPorCobrarService cuentaPorCobrarService;
            Miratix.Business.Distribucion.ClienteInfo cliente = new Miratix.Business.Distribucion.ClienteInfo();
            Miratix.Business.Distribucion.ClienteService clienteService;

            ImpuestoDetailInfo impuesto;

            Miratix.Business.Contabilidad.SucursalService sucursalService;

            DataTable result = null;

            try
            {
                // Uses the same company-to-connection mapping as ImportarSaldosRecalcular and the
                // field comment. A new company must be added in every one of these chains to reach
                // its source.
                if (IdEmpresa == 8)
                    ConnectionDorrivan = DataServices.OpenConnection("DorrivanRefresquera");
                else
                    if (IdEmpresa == 1)
                    ConnectionDorrivan = DataServices.OpenConnection("DorrivanZalteza");
                else
                    ConnectionDorrivan = DataServices.OpenConnection("DorrivanTijuana");

                // The whole pending-balance view is read into memory first. Nothing is written
                // until this read completes.
                SentenceSQL sentence = new SentenceSQL(string.Format("SELECT * FROM Credit.vwClientesSaldosImportarOnili"), ConnectionDorrivan);
                sentence.CommandTimeOut = 0;
                DataTable dt = sentence.GetTable();

                try
                {
                    //con la conexion del master de Onili
                    Connection = DataServices.OpenConnection();

                    // Reads the cobro type with id 1 once, before the loop. Its IdConcepto is the
                    // concept for every abono posted by AbonoEstadoCuenta below.
                    CobroTipoService cobroTipoService = new CobroTipoService(sessionID, Connection, Transaction);
                    CobroTipoInfo cobroTipo = cobroTipoService.GetDetailFromCache(1);

                    ImpuestoService impuestoService = new ImpuestoService(sessionID, Connection, Transaction);

                    // The DataView has an empty filter, so it keeps all current rows and visits
                    // them in ascending Fecha order. Older balances are therefore created before
                    // newer ones.
                    DataView dv = new DataView(dt, "", "Fecha", DataViewRowState.CurrentRows);
                    foreach (DataRowView dr in dv)
                    {
                        cuentaPorCobrarService = new CuentaPorCobrarService(sessionID, Connection, Transaction);
                        // Skips rows whose IdDocumento and Fecha already exist as a document
                        // reference. This makes the import repeatable: a second run only adds
                        // balances that were not created before.
                        if (cuentaPorCobrarService.ExistsByDocumentRef(dr["IdDocumento"].ToString(), (DateTime)dr["Fecha"]))
                            continue;

                        sucursalService = new Miratix.Business.Contabilidad.SucursalService(sessionID, Connection, Transaction);
                        // Turns the source branch code into the local branch id within IdEmpresa.
                        // The same id scopes the customer lookup and is stored as the cuenta's
                        // IdSucursal.
                        int idSucursal = sucursalService.CodeToId(dr["CodigoSucursal"].ToString(), IdEmpresa);

                        clienteService = new Miratix.Business.Distribucion.ClienteService(sessionID, Connection, Transaction);
                        cliente = clienteService.GetDetailFromCodeCache(dr["CodigoCliente"].ToString(), idSucursal);

                        // A customer code that is not found comes back with Identity 0. That row
                        // is skipped with no log entry, so unmatched customers leave no trace in
                        // EventLog.
                        if (cliente.Identity == 0)
                            continue;

                        cuentaPorCobrar = new CuentaPorCobrarInfo();
                        // Both FechaAfectacion and FechaDocumentoRef take the source Fecha, and
                        // Vencimiento comes from the row. Condiciones "C", concept 1, origin 1,
                        // currency 100 and series 0 are fixed for every imported balance. The
                        // source UUID is kept in Observaciones.
                        cuentaPorCobrar.FechaAfectacion = (DateTime)dr["Fecha"];
                        cuentaPorCobrar.CondicionesPago = "C";
                        cuentaPorCobrar.OrdenCompra = "Importacion de Saldo";
                        cuentaPorCobrar.IdDeudor = cliente.ClienteVentas.Deudor.Identity;
                        cuentaPorCobrar.IdConcepto = 1;
                        cuentaPorCobrar.IdOrigen = 1;//Factura
                        cuentaPorCobrar.IdDivisa = 100;
                        cuentaPorCobrar.IdCFDSerie = 0;
                        cuentaPorCobrar.IdDocumentoRef = dr["IdDocumento"].ToString();
                        cuentaPorCobrar.FechaDocumentoRef = (DateTime)dr["Fecha"];
                        cuentaPorCobrar.Vencimiento = (DateTime)dr["Vencimiento"];
                        cuentaPorCobrar.IdSucursal = idSucursal;
                        cuentaPorCobrar.Observaciones = dr["UUID"].ToString();
                        cuentaPorCobrar.ReferenciaAlf = dr["ReferenciaAlf"].ToString();
                        // ReferenciaNum must parse as a long. This line is outside the per-row
                        // try, so a non-numeric value throws to the outer handlers and ends the
                        // whole import instead of skipping the row.
                        cuentaPorCobrar.ReferenciaNum = long.Parse(dr["ReferenciaNum"].ToString());


                        // The whole balance becomes a single detail line with quantity 1. Its unit
                        // price is the source SubTotal and its first discount is the source
                        // Descuento amount, so no per-product detail is kept.
                        CuentaPorCobrarDetail detail = new CuentaPorCobrarDetail();
                        detail.SetAdded();
                        detail.CodigoConcepto = "0";
                        detail.DescripcionConcepto = "Importacion de saldo factura :" + cuentaPorCobrar.ReferenciaAlf + "-" + cuentaPorCobrar.ReferenciaNum.ToString();
                        detail.Cantidad = 1;
                        detail.IdUnidadMedida = 0;
                        detail.PrecioUnitario = (decimal)dr["SubTotal"];
                        detail.Descuentos.Descuento1 = (decimal)dr["Descuento"];
                        // Tax is added only when the source Impuestos amount is non-zero, and
                        // zero-tax balances get no tax line at all.
                        if ((decimal)dr["Impuestos"] != 0)
                        {
                            impuesto = new ImpuestoDetailInfo();
                            impuesto.Impuesto = impuestoService.GetDetailFromCache(2);//IVA 16%
                            decimal porcentaje = (decimal)16 / 100;
                            // Works the base back from the tax amount at a fixed 16% rate. For
                            // example, Impuestos 160 gives porcentaje 0.16 and a Base of 160 /
                            // 0.16 = 1000.
                            impuesto.Base = ((decimal)dr["Impuestos"]) / porcentaje;
                            impuesto.TipoAplicacion = "T";
                            impuesto.TipoFactor = "T";
                            impuesto.TasaOCuota = porcentaje;
                            detail.Impuestos.Add(impuesto);
                        }
                        cuentaPorCobrar.Details.Add(detail);

                        try
                        {
                            // A fresh transaction per row keeps Update, the APPLY step and the
                            // abono together. If any of them fails, all three are undone for that
                            // row only.
                            Transaction = Connection.BeginTransaction();

                            cuentaPorCobrarService = new CuentaPorCobrarService(sessionID, Connection, Transaction);
                            cuentaPorCobrar = cuentaPorCobrarService.Update(cuentaPorCobrar);

                            //Activar la cuenta
                            cuentaPorCobrarService.NextStep(cuentaPorCobrar.Identity, "APPLY");

                            // An abono is posted only for a positive source Abono. It uses today
                            // as the posting date, passes the row's UltimoAbono as the last date,
                            // and references the cuenta's ReferenciaAlf and ReferenciaNum.
                            if ((decimal)dr["Abono"] > 0)
                                cuentaPorCobrarService.AbonoEstadoCuenta(DateTime.Today,
                                                                         cobroTipo.IdConcepto,
                                                                         cuentaPorCobrar.Identity,
                                                                         cuentaPorCobrar.IdDeudor,
                                                                         cuentaPorCobrar.ReferenciaAlf,
                                                                         cuentaPorCobrar.ReferenciaNum,
                                                                         (decimal)dr["Abono"],
                                                                         "",
                                                                         (DateTime)dr["UltimoAbono"]
                                                                         );

                            Transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            // After a rollback the failure is only logged as a warning with the
                            // source IdDocumento, and the loop goes on with the next row.
                            Transaction.Rollback();
                            EventLog.WriteEntry("No se logro generar la cuenta X cobrar del pedido :[" + dr["IdDocumento"].ToString() + "]:" + ex.ToString(), EventLogType.Warning);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors raised while working on the default connection outside the per-row
                    // try end up here. The outer catch wraps them again, so callers receive a
                    // BusinessException nested inside another.
                    throw new BusinessException("Problemas al intentar abrir la conexión", ex);
                }
                finally
                {
                    DataServices.CloseConnection(Connection);
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Problemas al obtener los pedidos desde dorrivan", ex);
            }
            finally
            {
                DataServices.CloseConnection(ConnectionDorrivan);
            }

            return result;
        }

        /// <summary>
        /// Recalculates queued cuentas whose Reprocesado flag is 0. Each one's lines are rebuilt
        /// from its source order, and the new lines are saved only when the new total is within
        /// 0.08 of the stored one. Each queued cuenta has its own transaction; a mismatch rolls
        /// back, and any exception rolls back and stops the run.
        /// </summary>
        public void ImportarSaldosRecalcular(Guid sessionID, int IdEmpresa)
        {
            string empresa = "";
            
            if (IdEmpresa == 8)
            {
                ConnectionDorrivan = DataServices.OpenConnection("DorrivanRefresquera");
                // The connection name is also kept as text. It is later copied into
                // PedidoDorrivan.Origen, which RecalcularDetalleCXC passes to the order discount
                // lookup.
                empresa = "DorrivanRefresquera";
            }
            else if (IdEmpresa == 1)
            {
                ConnectionDorrivan = DataServices.OpenConnection("DorrivanZalteza");
                empresa = "DorrivanZalteza";
            }
            else
            {
                ConnectionDorrivan = DataServices.OpenConnection("DorrivanTijuana");
                empresa = "DorrivanTijuana";
            }


            try
            {
                Connection = DataServices.OpenConnection();
                // Reads the recalculation queue on the default connection, including the current
                // IdStatus and IdWorkflowStep of each cuenta so they can be put back afterwards.
                SentenceSQL sentence = new SentenceSQL(string.Format("SELECT IdCuentaPorCobrarTit, IdDocumentoRef, FechaDocumentoRef, Total, Saldo, IdStatus, IdWorkflowStep FROM Credit.CuentasPorCobrarTitRecalculos WHERE Reprocesado=0"), Connection);
                sentence.CommandTimeOut = 0;
                DataTable dt = sentence.GetTable();
                decimal totalCobranza = 0;
                // Queue rows are handled in ascending FechaDocumentoRef order.
                DataView dv = new DataView(dt, "", "FechaDocumentoRef", DataViewRowState.CurrentRows);
                foreach (DataRowView dr in dv)
                {
                    try
                    {
                        // References that begin with 51 or 36 are skipped before any transaction
                        // is opened for the row.
                        if (dr["IdDocumentoRef"].ToString().Substring(0, 2) == "51" || dr["IdDocumentoRef"].ToString().Substring(0, 2) == "36")
                            continue;

                        Transaction = Connection.BeginTransaction();

                        // The original status and workflow step are kept so the UPDATE before the
                        // commit can restore them after the temporary change below.
                        int idStatus = (int)dr["IdStatus"];
                        int idWorkFlow = (int)dr["IdWorkflowStep"];

                        // Sets the cuenta to status 1 and step 0 inside the transaction. Every
                        // path after this either restores the saved values and commits, or rolls
                        // back, and a rollback also undoes this change.
                        sentence = new SentenceSQL(string.Format("UPDATE Credit.CuentasPorCobrarTit SET IdStatus=1, IdWorkflowStep=0 WHERE IdCuentaPorCobrarTit ='{0}' AND FechaSys=Documents.fxDocumentDate('{0}')", EscapeSql(dr["IdCuentaPorCobrarTit"].ToString())), Connection, Transaction);
                        sentence.Execute();

                        CuentaPorCobrarService cuentaPorCobrarService = new CuentaPorCobrarService(sessionID, Connection, Transaction);
                        CuentaPorCobrarInfo cuentaPorCobrar = cuentaPorCobrarService.GetDetail(dr["IdCuentaPorCobrarTit"].ToString());
                        // The stored total is taken before any recalculation. It is the reference
                        // the 0.08 tolerance check compares against.
                        totalCobranza = cuentaPorCobrar.Total;
                        PedidoService dorrivanService = new PedidoService(sessionID, ConnectionDorrivan);
                        // The order is read from the source connection, which has no transaction,
                        // using the queue's IdDocumentoRef and FechaDocumentoRef. A result with no
                        // rows, or with an empty Transaccion in its first row, leads to a
                        // rollback.
                        DataTable pedidos = dorrivanService.LoadPedidos(dr["IdDocumentoRef"].ToString(), (DateTime)dr["FechaDocumentoRef"], "", false, "");

                        if (pedidos.Rows.Count > 0 && pedidos.Rows[0]["Transaccion"].ToString() != string.Empty)
                        {
                            List<TransaccionDorrivan> transacciones = dorrivanService.TraducirPedidos(pedidos);

                            foreach (TransaccionDorrivan Transaccion in transacciones)
                            {
                                foreach (PedidoInfo pedidoTemp in Transaccion.Pedidos)
                                {
                                    if (Transaction.Connection == null) break; // la cuenta ya se confirmó o se deshizo con un pedido anterior
                                    //con la conexion del master de Onili
                                    dorrivanService = new PedidoService(sessionID, Connection, Transaction);
                                    // RecalcularDetalleCXC appends to and returns the same
                                    // CuentaPorCobrarInfo it receives. Clearing here keeps lines
                                    // left by an earlier pass from being added twice.
                                    cuentaPorCobrar.Details.Clear();

                                    // A fresh PedidoDorrivanInfo carries only Origen. That is the
                                    // single field RecalcularDetalleCXC reads from it.
                                    pedidoTemp.PedidoDorrivan = new PedidoDorrivanInfo();
                                    pedidoTemp.PedidoDorrivan.Origen = empresa;
                                    CuentaPorCobrarInfo cXCRecalculada = RecalcularDetalleCXC(sessionID, cuentaPorCobrar, pedidoTemp);

                                    if (cXCRecalculada.Details.Count > 0)
                                    {
                                        // Accepts the recalculation only when it nearly matches
                                        // the stored total. For example, a stored 1000.00 and a
                                        // new 1000.05 differ by 0.05, which is under 0.08, so the
                                        // row is rewritten. A new 1000.10 is rolled back.
                                        if (Math.Abs(cXCRecalculada.Total - totalCobranza) < (decimal)0.08)
                                        {
                                            // A fixed text is written to Observaciones to mark the
                                            // cuenta as rewritten by this routine.
                                            cXCRecalculada.Observaciones = "Recalculo IEPS refresquera Abril";
                                            // Removes the stored per-detail taxes, tax headers and
                                            // details for this cuenta and FechaSys. The
                                            // recalculated lines, all marked SetAdded, are then
                                            // written by Update as the only lines.
                                            sentence = new SentenceSQL(string.Format("DELETE Credit.CuentasPorCobrarImpuestosDet WHERE IdCuentaPorCobrarTit = '{0}' AND FechaSys = '{1}'", EscapeSql(cuentaPorCobrar.Identity), cuentaPorCobrar.FechaSys.ToShortDateString()), Connection, Transaction);
                                            sentence.Execute();

                                            sentence = new SentenceSQL(string.Format("DELETE Credit.CuentasPorCobrarImpuestosTit WHERE IdCuentaPorCobrarTit = '{0}' AND FechaSys = '{1}'", EscapeSql(cuentaPorCobrar.Identity), cuentaPorCobrar.FechaSys.ToShortDateString()), Connection, Transaction);
                                            sentence.Execute();

                                            sentence = new SentenceSQL(string.Format("DELETE Credit.CuentasPorCobrarDet WHERE IdCuentaPorCobrarTit = '{0}' AND FechaSys = '{1}'", EscapeSql(cuentaPorCobrar.Identity), cuentaPorCobrar.FechaSys.ToShortDateString()), Connection, Transaction);
                                            sentence.Execute();

                                            cXCRecalculada = cuentaPorCobrarService.Update(cXCRecalculada);

                                            sentence = new SentenceSQL(string.Format("UPDATE Credit.CuentasPorCobrarTitRecalculos SET Reprocesado = 1 WHERE IdCuentaPorCobrarTit = '{0}'", EscapeSql(cuentaPorCobrar.Identity)), Connection, Transaction);
                                            // cuentaPorCobrar is the same object whose lines were
                                            // just rebuilt, so it still has lines here. The row is
                                            // therefore flagged Reprocesado = 1 and leaves the
                                            // queue read at the start.
                                            if (cuentaPorCobrar.Details.Count > 0)
                                                sentence.Execute();

                                            // Puts back the status and workflow step saved before
                                            // the temporary change, in the same transaction as the
                                            // new lines.
                                            sentence = new SentenceSQL(string.Format("UPDATE Credit.CuentasPorCobrarTit SET IdStatus={0}, IdWorkflowStep={1} WHERE IdCuentaPorCobrarTit ='{2}' AND FechaSys=Documents.fxDocumentDate('{2}')", idStatus, idWorkFlow, EscapeSql(dr["IdCuentaPorCobrarTit"].ToString())), Connection, Transaction);
                                            sentence.Execute();

                                            // After this commit the transaction has no connection.
                                            // The check at the top of the inner loop then stops
                                            // any further orders for this cuenta.
                                            Transaction.Commit();
                                        }
                                        else
                                            Transaction.Rollback();
                                    }
                                    else
                                        Transaction.Rollback();
                                }
                            }
                        }
                        else
                            Transaction.Rollback();
                    }
                    catch (Exception ex)
                    {
                        // Any error rolls back the current cuenta and is rethrown. This ends the
                        // whole run, while cuentas committed earlier keep their changes.
                        Transaction.Rollback();
                        throw new BusinessException("Problemas al intentar abrir la conexión", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps errors from the read of the queue and the rethrown per-row errors alike.
                throw new BusinessException("Problemas al intentar abrir la conexión", ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Appends one CuentaPorCobrarDetail per order line to CxC, each with an IVA tax and, for
        /// lines carrying IEPS, two IEPS taxes. It returns the same CxC instance. Lines with
        /// quantity 0 are built but not added. Every service runs on the current Connection and
        /// Transaction, so the caller's transaction must be open.
        /// </summary>
        private CuentaPorCobrarInfo RecalcularDetalleCXC(Guid sessionID, CuentaPorCobrarInfo CxC, PedidoInfo Pedido)
        {

            PedidoService pedidoService = new PedidoService(sessionID, Connection, Transaction);

            ImpuestoDetailInfo impuesto;
            ImpuestoService impuestoService = new ImpuestoService(sessionID, Connection, Transaction);

            Miratix.Business.Ventas.ClienteInfo cliente = new Miratix.Business.Ventas.ClienteInfo();
            Miratix.Business.Ventas.ClienteService clienteService = new Miratix.Business.Ventas.ClienteService(sessionID, Connection, Transaction);
            // Loads the Ventas customer by branch and code into the instance created above. Its
            // Deudor.DesgloseIEPS decides whether IEPS stays inside the unit price.
            clienteService.GetDetail(CxC.IdSucursal, Pedido.CodigoCliente, cliente);

            // The order-level discount is fetched once per order. It may be null, and every use
            // below checks for that.
            PedidoDescuentoInfo pedidoDescuentoPedido = pedidoService.GetPedidoImpDescPorc(Pedido.IdDocumento, Pedido.Fecha, Pedido.PedidoDorrivan.Origen);
            PedidoDescuentoInfo pedidoDescuento;

            foreach (PedidoDetInfo detalle in Pedido.Detalles)
            {
                // Starts each line again from the order-level discount, because a line with its
                // own discounts sets pedidoDescuento to null further down.
                pedidoDescuento = pedidoDescuentoPedido;
                CuentaPorCobrarDetail detail = new CuentaPorCobrarDetail();
                detail.SetAdded();
                Miratix.Business.Contabilidad.SucursalService sucursalService = new Miratix.Business.Contabilidad.SucursalService(sessionID, Connection, Transaction);
                // The branch is read from cache for every line. Only its IdCompany is used, to
                // look up the IEPS rates.
                Miratix.Business.Contabilidad.SucursalInfo sucursal = sucursalService.GetDetailFromCache(CxC.IdSucursal);
                detail.CodigoConcepto = detalle.CodigoItem;
                detail.DescripcionConcepto = detalle.DescripcionItem;
                detail.Cantidad = detalle.Cantidad;
                
                // A zero unit price falls back to PrecioGenerico. Otherwise, when IEPS is not
                // itemized, the IEPS amount is taken out of the price. For example, PrecioUnitario
                // 12 with MontoIEPS 2 and DesgloseIEPS false gives 10, while DesgloseIEPS true
                // keeps 12.
                if (detalle.PrecioUnitario == 0)
                    detail.PrecioUnitario = detalle.PrecioGenerico;
                else
                    detail.PrecioUnitario = detalle.PrecioUnitario - (cliente.Deudor.DesgloseIEPS ? 0 : detalle.MontoIEPS);

                detail.ClaveProductoServicio = detalle.CategoriaFiscal;
                detail.IdUnidadMedida = detalle.IdUnidadMedida;
                detail.GTIN = detalle.EAN;
                detail.Descuentos.PorcentajeDescuento1 = detalle.PorcDescuento1;
                detail.Descuentos.PorcentajeDescuento2 = detalle.PorcDescuento2;
                detail.Descuentos.PorcentajeDescuento3 = detalle.PorcDescuento3;
                detail.Descuentos.PorcentajeDescuento4 = detalle.PorcDescuento4;
                detail.Descuentos.PorcentajeDescuento5 = detalle.PorcDescuento5;
                if(detalle.PrecioUnitario==0 )
                {
                    // For a zero-price line the first discount equals the generic price, so the
                    // line nets to zero. In this branch pedidoDescuento keeps the order-level
                    // value.
                    detail.Descuentos.Descuento1 = detalle.PrecioGenerico;
                }
                else
                {
                    detail.Descuentos.Descuento1 = detalle.MontoDesc1;
                    detail.Descuentos.Descuento2 = detalle.MontoDesc2;
                    detail.Descuentos.Descuento3 = detalle.MontoDesc3;
                    detail.Descuentos.Descuento4 = detalle.MontoDesc4;
                    detail.Descuentos.Descuento5 = detalle.MontoDesc5;

                    // The order discount is used only when the line has none of its own. As a
                    // percentage it applies to the adjusted price: price 20 with Cantidad 5 gives
                    // Descuento1 = 20 × 0.05 = 1. As a fixed amount, Cantidad is the discount
                    // itself.
                    if (detail.Descuentos.Total == 0 && pedidoDescuento != null)
                    {
                        if (pedidoDescuento.Porcentaje)
                        {
                            detail.Descuentos.Descuento1 = detail.PrecioUnitario * (pedidoDescuento.Cantidad / 100);
                        }
                        else
                        {
                            detail.Descuentos.Descuento1 = pedidoDescuento.Cantidad;
                        }
                    }
                    else
                    {
                        // Lines with their own discounts drop the order discount, so the IEPS and
                        // liter bases below are not reduced a second time.
                        pedidoDescuento = null;
                    }
                }

                // Impuesto de IVA
                impuesto = new ImpuestoDetailInfo();
                impuesto.Impuesto = impuestoService.GetDetailFromCache(2);//IVA 16%

                if (detalle.PrecioUnitario == 0)
                    impuesto.Base = detalle.PrecioGenerico;
                else
                {
                    // The IVA base is the adjusted unit price minus all five discount amounts. For
                    // example, 10 with discounts 1 and 0.5 gives a base of 8.5.
                    impuesto.Base = detail.PrecioUnitario - detail.Descuentos.Descuento1 - detail.Descuentos.Descuento2 - detail.Descuentos.Descuento3 - detail.Descuentos.Descuento4 - detail.Descuentos.Descuento5;
                }
                impuesto.TipoAplicacion = "T";
                impuesto.TipoFactor = "T";
                // Zero-price lines get a 0 rate, and all other lines use the order line's
                // PorcImpV1.
                impuesto.TasaOCuota = detalle.PrecioUnitario == 0 ? 0 : detalle.PorcImpV1;
                impuesto.Clasificacion = "IVA";
                detail.Impuestos.Add(impuesto);

                // The IEPS taxes are added only for lines that carry an IEPS amount. Lines without
                // one keep only the IVA tax.
                if (detalle.MontoIEPS != 0)
                {
                    // Impuesto de IEPS
                    impuesto = new ImpuestoDetailInfo();
                    impuesto.Impuesto = impuestoService.GetDetailFromCache(21);

                    decimal ivaPedido = pedidoService.GetIepsByCompany(sucursal.IdCompany,CxC.FechaAfectacion.Date);
                    // Two rates come from the company: one at the cuenta's FechaAfectacion and one
                    // at the order's FechaCobro. A zero payment-date rate is replaced by 1 as the
                    // divisor, so the division below never divides by zero.
                    decimal ivaPago = pedidoService.GetIepsByCompany(sucursal.IdCompany, Pedido.FechaCobro.Date);
                    decimal divisorPago = ivaPago == 0 ? 1 : ivaPago;

                    if (pedidoDescuento != null)
                    {
                        // discount amount.
                        if (pedidoDescuento.Porcentaje)
                        {
                            // Scales the IEPS amount by the ratio of the two rates, then takes off
                            // a percentage order discount. For example, MontoIEPS 10, rates 3 and
                            // 2, and a 10% discount give 15 − 1.5 = 13.5.
                            impuesto.Base = (detalle.MontoIEPS * ivaPedido/divisorPago) - (detalle.MontoIEPS * ivaPedido / divisorPago * (pedidoDescuento.Cantidad / 100));
                        }
                        else
                        {
                            impuesto.Base = detalle.MontoIEPS * ivaPedido / divisorPago;
                        }
                    }
                    else
                    {
                        impuesto.Base = detalle.MontoIEPS * ivaPedido / divisorPago;
                    }
                    impuesto.TipoAplicacion = "T";
                    impuesto.TipoFactor = "T";
                    impuesto.TasaOCuota = detalle.PrecioUnitario == 0 ? 0 : detalle.PorcImpV1;
                    // The scaled IEPS amount is taxed at the line's PorcImpV1 under the IVA_IEPS
                    // classification, alongside the plain IVA tax.
                    impuesto.Clasificacion = "IVA_IEPS";

                    detail.Impuestos.Add(impuesto);

                    impuesto = new ImpuestoDetailInfo();
                    impuesto.Impuesto = impuestoService.GetDetailFromCache(17);

                    if (pedidoDescuento != null)
                    {
                        // discount amount.
                        if (pedidoDescuento.Porcentaje)
                        {
                            // The liter-based tax uses liters as its base, reduced only by a
                            // percentage order discount. For example, 6 liters with 10% gives 5.4,
                            // and a fixed-amount discount leaves 6.
                            impuesto.Base = detalle.Litros - (detalle.Litros * (pedidoDescuento.Cantidad / 100));
                        }
                        else
                        {
                            impuesto.Base = detalle.Litros;
                        }
                    }
                    else
                    {
                        impuesto.Base = detalle.Litros;
                    }
                    impuesto.TipoAplicacion = "T";
                    impuesto.TipoFactor = "C";
                    // TipoFactor "C" together with the company rate at FechaAfectacion makes this
                    // a per-liter amount. It is 0 for zero-price lines.
                    impuesto.TasaOCuota = detalle.PrecioUnitario == 0 ? 0 : ivaPedido;
                    impuesto.Clasificacion = "IEPS";
                    detail.Impuestos.Add(impuesto);
                }
                // Lines with quantity 0 are dropped only here, after their taxes were built, so
                // they never reach CxC.
                if (detail.Cantidad == 0)
                    continue;
                CxC.Details.Add(detail);
            }

            return CxC;

        }

        #endregion

        #region Consultas CXC
        /// <summary>
        /// Counts a branch's customer orders in the Dorrivan database of the branch's company. The
        /// default connection is used only to find the company id; it is then closed and replaced
        /// by the matching named connection.
        /// </summary>
        public int GetTotalRecordsPedidoCliente(Guid sessionID, int idBranch, Miratix.Kernel.Search.SearchConditionCollection conditions)
        {
            ValidateSession(sessionID);
            int result = 0;

            try
            {
                Connection = DataServices.OpenConnection();

                PedidoService pedidoService = new PedidoService(sessionID, Connection, Transaction);
                int idEmpresa = pedidoService.GetIdEmpresa(idBranch);
                string dorrivan = string.Empty;
                // Company 1 maps to DorrivanZalteza, 8 to DorrivanRefresquera and any other id to
                // DorrivanTijuana. The same chain appears in the two methods below.
                if (idEmpresa == 1)
                    dorrivan = "DorrivanZalteza";
                else if (idEmpresa == 8)
                    dorrivan = "DorrivanRefresquera";
                else
                    dorrivan = "DorrivanTijuana";

                DataServices.CloseConnection(Connection);
                Connection = DataServices.OpenConnection(dorrivan);
                // The service is built again because it is bound to the connection it was created
                // with. The first instance still points at the closed default connection.
                pedidoService = new PedidoService(sessionID, Connection, Transaction);
                result = pedidoService.GetTotalRecordsPedidoCliente(idBranch, conditions);

            }
            catch (Exception ex)
            {
                // If HandlException returns instead of throwing, the caller gets the initial 0.
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }
        /// <summary>
        /// Same connection switch as GetTotalRecordsPedidoCliente, but returns the page count for
        /// the same conditions.
        /// </summary>
        public int GetNumberOfPagesPedidoCliente(Guid sessionID, int idBranch, Miratix.Kernel.Search.SearchConditionCollection conditions)
        {
            ValidateSession(sessionID);
            int result = 0;

            try
            {
                Connection = DataServices.OpenConnection();

                PedidoService pedidoService = new PedidoService(sessionID, Connection, Transaction);
                int idEmpresa = pedidoService.GetIdEmpresa(idBranch);
                string dorrivan = string.Empty;
                if (idEmpresa == 1)
                    dorrivan = "DorrivanZalteza";
                else if (idEmpresa == 8)
                    dorrivan = "DorrivanRefresquera";
                else
                    dorrivan = "DorrivanTijuana";

                DataServices.CloseConnection(Connection);
                Connection = DataServices.OpenConnection(dorrivan);
                pedidoService = new PedidoService(sessionID, Connection, Transaction);
                result = pedidoService.GetNumberOfPagesPedidoCliente(idBranch, conditions);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }
        /// <summary>
        /// Same connection switch, returning one page of the branch's customer orders sorted by
        /// sortOrder. It stays null if the search throws and HandlException returns.
        /// </summary>
        public DataTable SearchPedidoCliente(Guid sessionID, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            ValidateSession(sessionID);

            DataTable result = null;

            try
            {
                Connection = DataServices.OpenConnection();

                PedidoService pedidoService = new PedidoService(sessionID, Connection, Transaction);
                int idEmpresa = pedidoService.GetIdEmpresa(idBranch);
                string dorrivan = string.Empty;
                if (idEmpresa == 1)
                    dorrivan = "DorrivanZalteza";
                else if (idEmpresa == 8)
                    dorrivan = "DorrivanRefresquera";
                else
                    dorrivan = "DorrivanTijuana";

                DataServices.CloseConnection(Connection);
                Connection = DataServices.OpenConnection(dorrivan);
                pedidoService = new PedidoService(sessionID, Connection, Transaction);
                result = pedidoService.SearchPedidoCliente(idBranch, conditions, sortOrder, page, pageSize);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return result;
        }
        #endregion

        #region Migracion

        public void GenerarCxCPedido(Guid sessioID, string idPedidoTit, string codigoSucursl, int idSucursal, string origen, bool anticipada)
        {
            // Shortcut for a single order. It passes 1970-01-01 as fecha, does not continue on
            // error and does not regenerate, and uses sincrono true, so stamping and e-mail happen
            // inline.
            GenerarCxCPedido(sessioID, idPedidoTit, codigoSucursl, idSucursal, origen, new DateTime(1970, 1, 1), false, false, anticipada, true);
        }

        /// <summary>
        /// Sobrecarga que solicita que se regenere la CxC
        /// </summary>
        /// <param name="sessioID"></param>
        /// <param name="idPedidoTit"></param>
        /// <param name="codigoSucursl"></param>
        /// <param name="idSucursal"></param>
        /// <param name="origen"></param>
        /// <param name="regeneraCxC"></param>
        /// <param name="anticipada"></param>
        public void GenerarCxCPedido(Guid sessioID, string idPedidoTit, string codigoSucursl, int idSucursal, string origen, bool regeneraCxC, bool anticipada, DateTimeOffset? fecha=null)
        {
            // Same as the previous overload but lets the caller ask for regeneration. The optional
            // fecha travels as nuevaFecha, the date handed to generation and cobranza.
            GenerarCxCPedido(sessioID, idPedidoTit, codigoSucursl, idSucursal, origen, new DateTime(1970, 1, 1), false, regeneraCxC, anticipada, true, fecha);
        }
        /// <summary>
        /// Loads and translates the source orders, then for each transaction generates cuentas
        /// through ProcesarPedido, stamps them inline or in parallel tasks, and marks the
        /// transaction in the source. Every step after loading runs on the default connection.
        /// </summary>
        public void GenerarCxCPedido(Guid sessioID, string idPedidoTit, string codigoSucursal, int idSucursal, string origen, DateTime fecha, bool continueOnError, bool regeneraCxC, bool anticipadas, bool sincrono=false, DateTimeOffset? nuevaFecha = null)
        {
            try
            {
                // With an order id the orders are read from the origen connection; without one,
                // LoadPedidos runs on the default connection with fecha, codigoSucursal and
                // anticipadas.
                if (idPedidoTit != null)
                    Connection = DataServices.OpenConnection(origen);
                else
                    Connection = DataServices.OpenConnection();

                PedidoService pedidoService = new PedidoService(sessioID, Connection);
                DataTable pedidos = pedidoService.LoadPedidos(idPedidoTit, fecha, codigoSucursal, anticipadas, origen);
                List<TransaccionDorrivan> Transacciones = pedidoService.TraducirPedidos(pedidos);

                if (idPedidoTit != null)
                {
                    // Once the orders are in memory, the origen connection is swapped for the
                    // default one, so the steps below write there.
                    DataServices.CloseConnection(Connection);
                    Connection = DataServices.OpenConnection();
                }

                foreach (TransaccionDorrivan transaccion in Transacciones)
                {
                    // Rebuilt per transaction because ProcesarPedido replaces the Transaction
                    // member, and the service must see the current value.
                    pedidoService = new PedidoService(sessioID, Connection, Transaction);

                    VentaDorrivan ventaDorrivan = pedidoService.LoadInfoSucursal(idSucursal);
                    ventaDorrivan.Origen = origen;
                    ventaDorrivan.Regenerar = regeneraCxC;
                    ventaDorrivan.Sincrono = sincrono;
                    ventaDorrivan.IdSucursal = idSucursal;
                    // VentaDorrivan carries the branch's series, cash box and settings from
                    // LoadInfoSucursal, plus this call's options and the transaction's orders,
                    // into ProcesarPedido.
                    ventaDorrivan.Pedidos = transaccion.Pedidos;

                    ProcesarPedido(sessioID, continueOnError, ventaDorrivan,nuevaFecha);

                    if(sincrono)
                    {
                        foreach (var pedido in ventaDorrivan.Pedidos)
                        {
                            try
                            {
                                // Intentar timbrar si no se ha requerido
                                if (pedido.PedidoDorrivan != null && pedido.PedidoDorrivan.IdDocumento.Trim() != string.Empty)
                                {
                                    pedidoService.TimbrarPedido(pedido.PedidoDorrivan.IdComprobante);
                                    pedido.PedidoDorrivan.Timbrado = true;
                                    pedido.PedidoDorrivan.HoraTimbrado = DateTime.Now;

                                    CuentaPorCobrarService cuentaPorCobrarService = new CuentaPorCobrarService(sessioID, Connection, Transaction);
                                    ComprobanteFiscalService comprobanteService = new ComprobanteFiscalService(sessioID, Connection, Transaction);
                                    DeudorService deudorService = new DeudorService(sessioID, Connection, Transaction);
                                    var cuentaPorCobrar = cuentaPorCobrarService.GetDetail(pedido.PedidoDorrivan.IdDocumento);
                                    var deudor = deudorService.GetDetailFromCache(cuentaPorCobrar.IdDeudor);
                                    // Mail is sent only when the debtor has configured addresses
                                    // and one of them matches the comprobante's type. A match with
                                    // an empty Correo sends nothing.
                                    if (deudor.ComprobantesCorreos.Count > 0)
                                    {
                                        var Comprobante = comprobanteService.GetDetail(pedido.PedidoDorrivan.IdComprobante);
                                        string correo = "";
                                        Miratix.Business.Contabilidad.ComprobanteCorreo comprobanteCorreo = deudor.ComprobantesCorreos.Find(item => item.ComprobanteTipoID == Comprobante.TipoComprobante);
                                        if (comprobanteCorreo != null)
                                            correo = comprobanteCorreo.Correo;
                                        if (correo != string.Empty)
                                        {
                                            //enviar correo con XML y Representacion Impresa
                                            comprobanteService.Enviar(Comprobante.Identity, correo, "PDF con representación impresa y XML del comprobante fiscal: " + Comprobante.TimbreFiscal.UUID);
                                        }

                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // The error text is stored on the order's record. With
                                // continueOnError it is logged and the next order is tried;
                                // otherwise it is rethrown and the remaining orders are not
                                // stamped.
                                pedido.PedidoDorrivan.Error = ex.ToString();
                                if (continueOnError)
                                    EventLog.WriteEntry("Timbrado. No se logro timbrar el pedido [" + pedido.IdDocumento + "].\r\n" + ex.ToString(), EventLogType.Error);
                                else
                                    throw new BusinessException("No se logro timbrar el pedido[" + pedido.IdDocumento + "].\r\n", ex);
                            }
                            finally
                            {
                                // The order record is saved whether stamping succeeded or failed,
                                // so Timbrado, HoraTimbrado or Error always reach the database.
                                if (pedido.PedidoDorrivan != null)
                                    pedidoService.UpdatePedidoDorrivan(pedido.PedidoDorrivan);
                            }
                        }
                    }
                    else
                    {
                        // Intentar timbrar si no se ha requerido
                        TimbrarPedidos(sessioID, origen, ventaDorrivan.Pedidos);
                    }
                    // Marcar la transaccion como realizada en origen
                    if (transaccion.IdTransaccion > 0)
                    {
                        // Runs only for positive transaction ids, after all its orders were
                        // handled. With continueOnError, failed orders do not stop the mark. The
                        // fecha passed is the caller's, which is 1970-01-01 from the short
                        // overloads.
                        pedidoService.MarcarTransaccion(transaccion.IdTransaccion, idSucursal, fecha, codigoSucursal, anticipadas, origen);
                    }
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Creates, saves, charges and advances the cuenta por cobrar for each order of
        /// ventaDorrivan, and records the result on the order's record. Regeneration first cancels
        /// the existing cuenta in its own committed transaction. Per-order errors are stored on the
        /// record, then either logged or rethrown depending on continueOnError.
        /// </summary>
        private void ProcesarPedido(Guid sessionID,bool continueOnError, VentaDorrivan ventaDorrivan, DateTimeOffset? nuevaFecha = null)
        {
            try
            {
                //con la conexion del master de Onili
                foreach (PedidoInfo pedido in ventaDorrivan.Pedidos)
                {
                    PedidoService dorrivanService = new PedidoService(sessionID, Connection, Transaction);

                    try
                    {
                        // Fetches the order's tracking record, which holds any cuenta id,
                        // comprobante id, stamping flag and error from earlier runs.
                        pedido.PedidoDorrivan = dorrivanService.GetPedidoDorrivan(pedido.IdDocumento, pedido.Fecha, ventaDorrivan.Origen,pedido.Preventa,pedido.Reparto);

                        Miratix.Business.Ventas.ClienteService clienteService = new Miratix.Business.Ventas.ClienteService(sessionID, Connection, Transaction);
                        pedido.Cliente = clienteService.Create();
                        // The customer must exist in the branch, otherwise the order fails with a
                        // BusinessException. The loaded customer supplies the debtor's IdFormaPago
                        // for the cobranza.
                        if (!clienteService.Exists(ventaDorrivan.IdSucursal, pedido.CodigoCliente))
                        {
                            throw new BusinessException("El cliente no fue encontrado en Onili [" + pedido.CodigoCliente + "]");
                        }
                        clienteService.GetDetail(ventaDorrivan.IdSucursal, pedido.CodigoCliente, (Miratix.Business.Ventas.ClienteInfo)pedido.Cliente);

                        // Without Regenerar, a stamped order or one that already has a cuenta id
                        // is left untouched. Only orders with no cuenta go on. With Regenerar,
                        // every order goes on.
                        if (pedido.PedidoDorrivan.Timbrado && !ventaDorrivan.Regenerar)
                            continue;

                        if (!ventaDorrivan.Regenerar && (pedido.PedidoDorrivan.IdDocumento.Trim() != string.Empty))
                            continue;

                        CuentaPorCobrarService cuentaPorCobrarService = new CuentaPorCobrarService(sessionID, Connection, Transaction);
                        CuentaPorCobrarInfo cuentaPorCobrarOriginal = new CuentaPorCobrarInfo();

                        CuentaPorCobrarInfo cuentaPorCobrar;

                        if (ventaDorrivan.Regenerar && (pedido.PedidoDorrivan.IdDocumento.Trim() != string.Empty))
                        {
                            try
                            {

                                // The existing cuenta is read before cancelling. Its total and
                                // comprobante are compared with the new cuenta further down.
                                cuentaPorCobrarOriginal = cuentaPorCobrarService.GetDetail(pedido.PedidoDorrivan.IdDocumento);

                                if (cuentaPorCobrarService.CancelacionPendiente(cuentaPorCobrarOriginal))
                                    throw new BusinessException("La cuenta por cobrar tiene una cancelación pendiente");

                                // The cancellation commits in its own transaction before the new
                                // cuenta is built. If generating or saving the new one then fails,
                                // the old cuenta stays cancelled and the record reads "CUENTA POR
                                // COBRAR REFACTURADA".
                                Transaction = Connection.BeginTransaction();
                                PedidoService pedidoService = new PedidoService(sessionID, Connection, Transaction);
                                // Cancelar la cuenta por cobrar
                                pedidoService.CancelarCuentaPorCobrar(pedido.PedidoDorrivan.IdDocumento);
                                pedido.PedidoDorrivan.Timbrado = false;
                                pedido.PedidoDorrivan.Error = "CUENTA POR COBRAR REFACTURADA";
                                // Marcar el registro en dorrivan
                                pedidoService.UpdatePedidoDorrivan(pedido.PedidoDorrivan);
                                Transaction.Commit();
                            }
                            catch (Exception ex)
                            {
                                Transaction.Rollback();
                                throw new BusinessException("Error al cancelar la cuenta por cobrar", ex);
                            }
                        }

                        // Builds the new cuenta in memory from the order, series and branch, with
                        // nuevaFecha when given. Nothing is saved yet.
                        cuentaPorCobrar = dorrivanService.GenerarCuentaPorCobrar(ventaDorrivan.IdCFDSerie, ventaDorrivan.IdSucursal, pedido,nuevaFecha);

                        if (ventaDorrivan.Regenerar && (pedido.PedidoDorrivan.IdDocumento.Trim() != string.Empty))
                        {
                            DateTime hoy = DateTime.Today.Date;
                            hoy = new DateTime(hoy.Year, hoy.Month, hoy.Day);
                            // The new comprobante is related to the old one only when the old
                            // cuenta had a comprobante, the totals differ by at most 1 (500.40
                            // versus 500.90 qualifies), and FechaCobro is not exactly today at
                            // midnight.
                            if ((cuentaPorCobrarOriginal.IdComprobanteTit.Trim() != string.Empty) && Math.Abs(cuentaPorCobrarOriginal.Total - cuentaPorCobrar.Total) <= 1 && pedido.FechaCobro != hoy)
                            {
                                // Verificar que la factura original se haya timbrado
                                ComprobanteFiscalService comprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection, Transaction);
                                ComprobanteFiscalInfo comprobanteFiscal = comprobanteFiscalService.GetDetail(cuentaPorCobrarOriginal.IdComprobanteTit);
                                if (comprobanteFiscal.TimbreFiscal.UUID.Trim() != "")
                                {
                                    // IdComprobante still holds the old comprobante here, because
                                    // the record is overwritten with the new ids only after saving
                                    // below.
                                    CuentaPorCobrarComprobanteRel cuentaPorCobrarComprobanteRel = new CuentaPorCobrarComprobanteRel() { IdComprobante = pedido.PedidoDorrivan.IdComprobante, FechaComprobante = pedido.PedidoDorrivan.FechaComprobante, TipoRelacion = "04" };
                                    cuentaPorCobrar.ComprobantesRelacionados.Add(cuentaPorCobrarComprobanteRel);
                                }
                            }
                        }

                        // A cuenta with no lines is not saved. The record gets "SIN CONCEPTOS",
                        // which the finally block persists.
                        if (cuentaPorCobrar.Details.Count == 0)
                            pedido.PedidoDorrivan.Error = "SIN CONCEPTOS";
                        else
                        {
                            //con la conexion del master de Onili
                            try
                            {
                                // In one transaction the cuenta is saved, charged, activated and
                                // advanced one workflow step, and its ids are written to the
                                // record. A failure at any step undoes all of them.
                                Transaction = Connection.BeginTransaction();

                                PedidoService pedidoService = new PedidoService(sessionID, Connection, Transaction);

                                cuentaPorCobrarService = new CuentaPorCobrarService(sessionID, Connection, Transaction);
                                //Guardar el documento
                                cuentaPorCobrar = cuentaPorCobrarService.Update(cuentaPorCobrar);

                                // When nuevaFecha is given, it is also passed to the cobranza.
                                if(nuevaFecha==null)
                                    pedidoService.GenerarCobranza(ventaDorrivan.IdCaja, ((Miratix.Business.Ventas.ClienteInfo)pedido.Cliente).Deudor.IdFormaPago, cuentaPorCobrar);
                                else
                                    pedidoService.GenerarCobranza(ventaDorrivan.IdCaja, ((Miratix.Business.Ventas.ClienteInfo)pedido.Cliente).Deudor.IdFormaPago, cuentaPorCobrar,nuevaFecha);

                                //Activar la cuenta
                                cuentaPorCobrarService.Activate(cuentaPorCobrar.Identity);

                                cuentaPorCobrarService = new CuentaPorCobrarService(sessionID, Connection, Transaction);
                                // Reloaded after activation so CurrentStep is current. NextStep
                                // then moves the cuenta to the step after it.
                                cuentaPorCobrar = cuentaPorCobrarService.GetDetail(cuentaPorCobrar.Identity);
                                cuentaPorCobrarService.NextStep(cuentaPorCobrar.Identity, cuentaPorCobrar.CurrentStep.NextStep.IdWorkflowStep);

                                cuentaPorCobrarService = new CuentaPorCobrarService(sessionID, Connection, Transaction);
                                // Reloaded again to pick up the comprobante id and date that exist
                                // after the step, before they are copied to the record.
                                cuentaPorCobrar = cuentaPorCobrarService.GetDetail(cuentaPorCobrar.Identity);

                                pedido.PedidoDorrivan.IdDocumento = cuentaPorCobrar.Identity;
                                pedido.PedidoDorrivan.FechaDocumento = cuentaPorCobrar.FechaSys;
                                pedido.PedidoDorrivan.IdComprobante = cuentaPorCobrar.IdComprobanteTit;
                                pedido.PedidoDorrivan.FechaComprobante = cuentaPorCobrar.FechaComprobante;

                                pedidoService.UpdatePedidoDorrivan(pedido.PedidoDorrivan);
                                Transaction.Commit();
                            }
                            catch (Exception ex)
                            {
                                Transaction.Rollback();
                                throw new BusinessException("Error al aplicar la cuenta por cobrar del pedido [" + pedido.IdDocumento + "]", ex);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // The error is stored on the record when it exists, so the finally block
                        // saves it. Without continueOnError the first failing order stops the
                        // remaining ones.
                        if (pedido.PedidoDorrivan != null)
                            pedido.PedidoDorrivan.Error = ex.ToString();

                        if (!continueOnError)
                            throw new BusinessException("Error al generar la cuenta por cobrar del pedido [" + pedido.IdDocumento + "]", ex);

                        EventLog.WriteEntry("Pedidos. No se logro generar la cuenta por cobrar del pedido [" + pedido.IdDocumento + "].\r\n" + ex.ToString(), EventLogType.Error);
                    }
                    finally
                    {
                        // The record is saved after every order, whether it was skipped, succeeded
                        // or failed. This uses the service built at the start of the iteration.
                        if (pedido.PedidoDorrivan != null)
                            dorrivanService.UpdatePedidoDorrivan(pedido.PedidoDorrivan);
                    }
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
        }

        /// <summary>
        /// Cancelación de la cuenta por cobrar del pedido
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="idPedidoTit"></param>
        /// <param name="origen"></param>
        public void CancelarCuentaPorCobrar(Guid sessionID, string idPedidoTit, DateTime fechaPedido, string origen)
        {
            // Cancels the cuenta of an order found by id, date and origen inside one transaction.
            // Any error rolls it back before HandlException sees it.
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                try
                {
                    Transaction = Connection.BeginTransaction();

                    PedidoService pedidoService = new PedidoService(sessionID, Connection, Transaction);
                    
                    pedidoService.CancelarCuentaPorCobrar(idPedidoTit, fechaPedido, origen);

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    throw ex;
                }

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        public void CancelarCuentaPorCobrarRefacturacion(Guid sessionID, string idPedidoTit, DateTime fechaPedido)
        {
            // Same transaction pattern as the cancellation by order, but calls the service's
            // refacturación variant with the order id and date only.
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                try
                {
                    Transaction = Connection.BeginTransaction();

                    PedidoService pedidoService = new PedidoService(sessionID, Connection, Transaction);

                    pedidoService.CancelarCuentaPorCobrarRefacturacion(idPedidoTit, fechaPedido);

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    throw ex;
                }

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        public void CancelarCuentaPorCobrar(Guid sessionID, string idCuentaPorCobrar)
        {
            // Same pattern, but cancels directly by cuenta por cobrar id, the same call
            // ProcesarPedido uses before regenerating.
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                try
                {
                    Transaction = Connection.BeginTransaction();

                    PedidoService pedidoService = new PedidoService(sessionID, Connection, Transaction);

                    pedidoService.CancelarCuentaPorCobrar(idCuentaPorCobrar);

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    throw ex;
                }

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Metodo para mandar a timbrar los pedidos
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="fecha"></param>
        /// <param name="codigoSucursal"></param>
        /// <param name="anticipada"></param>
        /// <param name="origen"></param>
        public void TimbrarPedidos(Guid sessionID, DateTime fecha, string codigoSucursal, bool anticipada, string origen)
        {
            // Loads the orders for a date, branch code, advance flag and origen on the default
            // connection. Stamping itself uses the task-based overload, which opens its own
            // connections.
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                PedidoService pedidoService = new PedidoService(sessionID, Connection, Transaction);

                List<PedidoInfo> pedidos = pedidoService.LoadPedidos(fecha, codigoSucursal, anticipada, origen);

                TimbrarPedidos(sessionID, origen, pedidos);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Metodo que hce inicia la tarea to timbrar la lista de pedidos que se reciban
        /// encargado de crear lso hilos de tareas
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="origen"></param>
        /// <param name="pedidos"></param>
        public void TimbrarPedidos(Guid sessionID, string origen, List<PedidoInfo> pedidos)
        {
            try
            {
                // A null or empty list does nothing.
                if (pedidos != null && pedidos.Count > 0)
                {
                    List<Task> tasks = new List<Task>();
                    foreach (var pedido in pedidos)
                    {
                        // Each order is stamped in its own task with its own connection, because
                        // the shared Connection member cannot serve several threads. Since C# 5
                        // the foreach variable is fresh per iteration, so each task captures its
                        // own order.
                        tasks.Add(Task.Run(() =>
                        {
                            IDbConnection configConnection = DataServices.OpenConnection();

                            try
                            {
                                PedidoService dorrivanService = new PedidoService(sessionID, configConnection);
                                dorrivanService.TimbrarPedido(origen, pedido);
                            }
                            catch (Exception ex)
                            {
                                // Failures are logged per order and do not stop the other tasks or
                                // the caller.
                                Miratix.Kernel.Tracing.EventLog.WriteEntry("Ocurrió un problema en el proceso de timbrado de pedidos.\r\n" + ex.ToString(), EventLogType.Error);
                            }
                            finally
                            {
                                DataServices.CloseConnection(configConnection);
                            }
                        }));

                        // At most ten tasks run at once. For example, 25 orders run in batches of
                        // 10, 10 and the remaining 5 after the loop, and each batch is awaited
                        // before the next starts.
                        if (tasks.Count >= 10)
                        {
                            Task.WaitAll(tasks.ToArray());
                            tasks.Clear();
                        }
                    }

                    if (tasks.Count > 0)
                    {
                        Task.WaitAll(tasks.ToArray());
                        tasks.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
        }

        public void GenerarAbono(Guid sessionID, int idSucursal, string codigoSucursal, string idPedidoTit, DateTime fechaPedido, string origen, decimal abono, DateTime fechaAbono, string idCuentaPorCobrarTit)
        {
            // Posts an abono of the given amount and date for an order, within one transaction on
            // the default connection. The cuenta id is passed on as given.
            try
            {
                Connection = DataServices.OpenConnection();

                try
                {
                    Transaction = Connection.BeginTransaction();

                    PedidoService pedidoService = new PedidoService(sessionID, Connection, Transaction);

                    pedidoService.GenerarAbono(idSucursal, codigoSucursal, idPedidoTit, fechaPedido, origen, abono, fechaAbono, idCuentaPorCobrarTit);

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        public byte[] GenerarImpresion(Guid sessionID, string idComprobante)
        {
            // Starts as an empty array, which is what returns if generation throws and
            // HandlException returns.
            byte[] pdf = new byte[0];

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService comprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection, Transaction);
                pdf = comprobanteFiscalService.GenerarPrintPdf(idComprobante);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return pdf;
        }

        public byte[] GenerarImpresionByPedido(Guid sessionID, string idPedido, DateTime fechaPedido, string origen)
        {
            ValidateSession(sessionID);

            byte[] pdf = new byte[0];

            try
            {
                Connection = DataServices.OpenConnection();

                PedidoService pedidoService = new PedidoService(sessionID, Connection, Transaction);
                // Looks up the comprobante id linked to the order by id, date and origen, then
                // prints that comprobante as PDF.
                string idComprobante = pedidoService.GetPedidoComprobante(idPedido, fechaPedido, origen);

                ComprobanteFiscalService comprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection, Transaction);
                pdf = comprobanteFiscalService.GenerarPrintPdf(idComprobante);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return pdf;
        }

        public string GetPedidoComprobanteXml(Guid sessionID, string idPedido, DateTime fechaPedido, string origen)
        {
            ValidateSession(sessionID);

            string xml = string.Empty;

            try
            {
                Connection = DataServices.OpenConnection();

                PedidoService pedidoService = new PedidoService(sessionID, Connection, Transaction);
                // Same lookup as the PDF by order, but returns the comprobante's XML, or an empty
                // string when the call fails and HandlException returns.
                string idComprobante = pedidoService.GetPedidoComprobante(idPedido, fechaPedido, origen);

                ComprobanteFiscalService comprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection, Transaction);
                xml = comprobanteFiscalService.GetXml(idComprobante);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return xml;
        }

        public void RegenerarAdenda(Guid sessionID, string idPedidoTit, DateTime fechaPedido, string origen)
        {
            // Rebuilds the addenda of the order's comprobante through the service. There is no
            // explicit transaction here.
            try
            {
                Connection = DataServices.OpenConnection();

                PedidoService pedidoService = new PedidoService(sessionID, Connection, Transaction);
                pedidoService.RegenerarAdenda(idPedidoTit, fechaPedido, origen);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        public string GetReferencia(Guid sessionID, string IdPedidoTit)
        {
            string ReferenciaBancaria = "";

            try
            {
                // Returns the bank reference stored for the order id, or an empty string if the
                // lookup fails and HandlException returns.
                Connection = DataServices.OpenConnection();

                PedidoService pedidoService = new PedidoService(sessionID, Connection, Transaction);
                ReferenciaBancaria = pedidoService.GetReferencia(IdPedidoTit);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return ReferenciaBancaria;
        }

        /// <summary>
        /// Generacion de cobranza
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="idSucursal"></param>
        /// <param name="idCuentaPorCobrarTit"></param>
        public void GenerarCobranza(Guid sessionID, int idSucursal, string idCuentaPorCobrarTit)
        {
            // Charges an existing cuenta using the branch's cash box from LoadInfoSucursal. 0 is
            // passed where ProcesarPedido passes the debtor's IdFormaPago.
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                try
                {
                    Transaction = Connection.BeginTransaction();

                    PedidoService pedidoService = new PedidoService(sessionID, Connection, Transaction);
                    VentaDorrivan ventaDorrivan = pedidoService.LoadInfoSucursal(idSucursal);
                    pedidoService.GenerarCobranza(ventaDorrivan.IdCaja, 0, idCuentaPorCobrarTit);

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }


        /// <summary>
        /// Solicitud para sustituir comprobante
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="idPedidoTit"></param>
        /// <param name="fechaPedido"></param>
        /// <param name="origen"></param>
        public void SustituirComprobante(Guid sessionID, string idPedidoTit, DateTime fechaPedido, string origen)
        {
            // Asks CuentaPorCobrarFacade to regenerate the invoice of the order's cuenta. Orders
            // without a generated cuenta are rejected first.
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                PedidoService pedidoService = new PedidoService(sessionID, Connection, Transaction);
                PedidoDorrivanInfo pedidoDorrivan = pedidoService.GetPedidoDorrivan(idPedidoTit, fechaPedido, origen);
                if (string.IsNullOrEmpty(pedidoDorrivan.IdDocumento))
                {
                    throw new BusinessException("No se ha generado la cuenta por cobrar del pedido " + idPedidoTit);
                }

                CuentaPorCobrarFacade cuentaPorCobrarFacade = new CuentaPorCobrarFacade();
                cuentaPorCobrarFacade.RegenerarFactura(sessionID, pedidoDorrivan.IdDocumento);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }
        #endregion

        #region Ticker desde función

        /// <summary>
        /// Proceso que desglozar los saldo por ticker para pedidos
        /// a partir de la función Credit.fxCobranzasRefresqueraEnero2018
        /// que esta en la base Dorrivan de Refresquera.
        /// </summary>
        /// <param name="sessionID">Sessión activa</param>
        public void DesglozarAbonos(Guid sessionID)
        {
            // Flag set for each row that goes through the detail rebuild. It is declared outside
            // the loop and never reset.
            bool comprobante = false;
            try
            {
                Connection = DataServices.OpenConnection();

                string query = "";

                SentenceSQL sentence = new SentenceSQL(query, Connection, Transaction);

                // Reads the rows of the database function on the default connection, sorted by
                // IdPedidoTit.
                FunctionSQL function = new FunctionSQL("Credit", "fxCobranzasRefresqueraEnero2018", Connection);
                function.SortExpression = "IdPedidoTit";

                DataTable dt = function.GetTable();

                try
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Only rows whose trimmed IdComprobantePago is "-" are processed, and all
                        // others are skipped before a transaction opens.
                        if (dr["IdComprobantePago"].ToString().Trim() != "-")
                            continue;
                        string IdPedidoTit = dr["IdPedidoTit"].ToString();
                        DateTime fecha = (DateTime)dr["Fecha"];
                        string Origen = dr["Origen"].ToString();
                        int idSucursal = (int)dr["IdSucursal"];
                        string codigoSucursal = dr["CodigoSucursal"].ToString();
                        Miratix.Business.Credito.SucursalService sucusalService = new Miratix.Business.Credito.SucursalService(sessionID, Connection, Transaction);
                        Miratix.Business.Credito.SucursalInfo sucursalInfo = sucusalService.Create();
                        // The branch is loaded to get its default cash box, IdCajaPredeterminada,
                        // for the abonos built further down.
                        sucusalService.GetDetail(idSucursal, codigoSucursal, sucursalInfo, true);

                        // One transaction per row. Everything up to the commit for this order is
                        // undone together on failure.
                        Transaction = Connection.BeginTransaction();

                        //Traducir informacion de pedido
                        PedidoService pedidoService = new PedidoService(sessionID, Connection, Transaction);
                        PedidoDorrivanInfo pedidoPix = pedidoService.GetPedidoDorrivan(IdPedidoTit, fecha, Origen);

                        // A second connection to origen is opened for each row to read the order.
                        // It is closed near the end of the rebuild branch.
                        IDbConnection ConnectionPedidos = DataServices.OpenConnection(Origen);
                        PedidoService pedidoService2 = new PedidoService(sessionID, ConnectionPedidos);
                        // These orders, read with DateTime.Now as the date and the default origen,
                        // are the ones translated and used to rebuild the lines.
                        DataTable pedidosCobranza = pedidoService2.LoadPedidos(IdPedidoTit, DateTime.Now, string.Empty, false, Origen);
                        Console.WriteLine(IdPedidoTit);
                        string idCuentaPorCobrarTit = pedidoPix.IdDocumento;


                        //checar si se debe de eliminar la cobranza existente no.
                        CobranzaInfo Cobranza = new CobranzaInfo();
                        CobranzaService cbService = new CobranzaService(sessionID, Connection, Transaction);
                        if (dr["IdCobranzaTit"].ToString() != string.Empty)
                        {
                            // When the row names an existing cobranza, it is loaded so the code
                            // below can cancel it.
                            Cobranza = cbService.GetDetail(dr["IdCobranzaTit"].ToString());
                        }
                        else
                            Cobranza = new CobranzaInfo();

                        CuentaPorCobrarInfo cuentaPorCobrar = new CuentaPorCobrarInfo();
                        CuentaPorCobrarService cuentaPorCobrarService = new CuentaPorCobrarService(sessionID, Connection, Transaction);

                        if (dr["IdComprobantePago"].ToString().Trim() == "-")
                        {
                            comprobante = true;
                            cuentaPorCobrar = cuentaPorCobrarService.GetDetail(idCuentaPorCobrarTit);

                            int estatusCxC = cuentaPorCobrar.Status;
                            int workflow = cuentaPorCobrar.CurrentStep.IdWorkflowStep;
                            //cambiar la cuenta por cobrar a con errores (1)
                            sentence = new SentenceSQL(string.Format("UPDATE Credit.CuentasPorCobrarTit SET IdStatus=1, IdWorkflowStep=0 WHERE IdCuentaPorCobrarTit ='{0}'", EscapeSql(cuentaPorCobrar.Identity)), Connection, Transaction);
                            sentence.Execute();

                            //Actualizar la vuelta a consultar la CXC
                            cuentaPorCobrar = cuentaPorCobrarService.GetDetail(idCuentaPorCobrarTit);

                            //Limpiar el detalle para mandar a guardar el nuevo     
                            pedidoService = new PedidoService(sessionID, Connection, Transaction);
                            cuentaPorCobrar.Details.Clear();//La idea es agregar los productos en base a lo que esta en Dorrivan.
                            // El detalle anterior y sus impuestos se borran también de la base, como en ImportarSaldosRecalcular
                            foreach (string tabla in new[] { "CuentasPorCobrarImpuestosDet", "CuentasPorCobrarImpuestosTit", "CuentasPorCobrarDet" })
                            {
                                // Deletes by cuenta id alone, with no FechaSys filter, using a
                                // bound parameter instead of an escaped literal.
                                sentence = new SentenceSQL("DELETE Credit." + tabla + " WHERE IdCuentaPorCobrarTit = @IdCuentaPorCobrarTit", Connection, Transaction);
                                sentence.Parameters.Add("@IdCuentaPorCobrarTit", DbType.String).Value = cuentaPorCobrar.Identity;
                                sentence.Execute();
                            }

                            DataTable pedidos = pedidoService2.LoadPedidos(IdPedidoTit, fecha, "", false, "");

                            List<TransaccionDorrivan> Transacciones = pedidoService2.TraducirPedidos(pedidosCobranza);

                            foreach (TransaccionDorrivan Transaccion in Transacciones)
                            {
                                foreach (PedidoInfo pedidoTemp in Transaccion.Pedidos)
                                {
                                    // The stored record is attached so RecalcularDetalleCXC reads
                                    // its Origen for the discount lookup.
                                    pedidoTemp.PedidoDorrivan = pedidoPix;
                                    CuentaPorCobrarInfo cXCRecalculada = RecalcularDetalleCXC(sessionID, cuentaPorCobrar, pedidoTemp);
                                    // RecalcularDetalleCXC marks every line SetAdded. All lines,
                                    // including ones from earlier orders of this loop, are
                                    // switched to modified before Update.
                                    cuentaPorCobrar.Details.ForEach(detail => { detail.SetModified(); });

                                    // The fixed OrdenCompra text marks the cuenta as recalculated
                                    // by this routine.
                                    cXCRecalculada.OrdenCompra = "Importacion de Saldo[Recalculado]";

                                    cXCRecalculada = cuentaPorCobrarService.Update(cXCRecalculada);
                                    // Writes back the status and step kept before the lines were
                                    // replaced. It runs once per translated order.
                                    sentence = new SentenceSQL(string.Format("UPDATE Credit.CuentasPorCobrarTit SET IdStatus={0}, IdWorkflowStep={1} WHERE IdCuentaPorCobrarTit ='{2}'", estatusCxC, workflow, EscapeSql(cuentaPorCobrar.Identity)), Connection, Transaction);
                                    sentence.Execute();
                                }
                            }


                            //Cancelar las cobranza de la CXC
                            query = "  SELECT DISTINCT D.IdCobranzaTit " +
                            " FROM Credit.CobranzasTit T " +
                            " INNER JOIN Credit.CobranzasDet D ON D.IdCobranzaTit = T.IdCobranzaTit AND D.FechaSys = T.FechaSys " +
                            " WHERE D.IdCuentaPorCobrarTit = '" + EscapeSql(idCuentaPorCobrarTit) + "' " +
                            " AND FechaAfectacion BETWEEN '20170101' AND '20180131'";
                            // Finds every cobranza that touches this cuenta with FechaAfectacion
                            // between 2017-01-01 and 2018-01-31. Each one has its abonos reversed
                            // and is then deactivated.
                            sentence = new SentenceSQL(query, Connection, Transaction);
                            DataTable dtCuentas = sentence.GetTable();
                            foreach (DataRow dr2 in dtCuentas.Rows)
                            {
                                Cobranza = cbService.GetDetail(dr2["IdCobranzaTit"].ToString());
                                cbService.CancelarAbonarCuentasPorCobrar(Cobranza);
                                cbService.Deactivate(Cobranza.Identity);
                            }

                            // Closes the per-row origen connection with Close, not
                            // DataServices.CloseConnection.
                            ConnectionPedidos.Close();
                        }
                        if (Cobranza.Total == (decimal)dr["Abonado"] && !comprobante)
                        {
                            DateTime FechaAbono = (DateTime)dr["UltimoAbono"];
                            // Anuls the cobranza's payment receipt and moves its FechaAfectacion
                            // to the row's last abono date.
                            query = "UPDATE Credit.CobranzasTit SET IdComprobantePago= '------------------', FechaAfectacion = '" + FechaAbono.ToShortDateString() + "' WHERE IdCobranzaTit = '" + EscapeSql(dr["IdCobranzaTit"].ToString()) + "'";//Anular comprobante de pago
                            sentence = new SentenceSQL(query, Connection, Transaction);
                            sentence.Execute();
                        }
                        else
                        {
                            //Eliminar el documento
                            if (Cobranza.Identity != string.Empty)
                            {
                                // Se relee: la cancelación de arriba pudo ya cancelarla (estatus 0, sin abonos que revertir)
                                Cobranza = cbService.GetDetail(Cobranza.Identity);
                                // Reverses the abonos the cobranza applied, then deactivates it,
                                // in that order, using the freshly reread state.
                                cbService.CancelarAbonarCuentasPorCobrar(Cobranza);

                                cbService.Deactivate(Cobranza.Identity);
                            }

                            //Desglose de abonos
                            // El servidor enlazado de Dorrivan sale de la configuración (Configuracion/Custom/Dorrivan, ServidorEnlazado)
                            string servidorEnlazado = Miratix.Kernel.Server.Configuration.GetValue("Configuracion/Custom/Dorrivan", "ServidorEnlazado");
                            // Reads each abono posted against the source document in the same date
                            // window, through the linked server. C.Afectador = 'A' keeps only rows
                            // whose concept is an abono.
                            query = " SELECT Importe AS MontoAbono, Fecha AS FechaAbono" +
" FROM [" + servidorEnlazado + "].Dorrivan.Credit.EstadosCuenta EC" +
" JOIN [" + servidorEnlazado + "].Dorrivan.Credit.Conceptos C" +
" ON C.IdConcepto = EC.IdConcepto" +
" WHERE Fecha BETWEEN '20170101' AND '20180131'" +
" AND C.Afectador = 'A'  " +//Abono
"AND IdReferencia = '" + EscapeSql(dr["IdDocumento"].ToString()) + "'";

                            sentence = new SentenceSQL(query, Connection, Transaction);
                            DataTable DtAbonos = sentence.GetTable();

                            CuentaPorCobrarService CXCService = new CuentaPorCobrarService(sessionID, Connection, Transaction);
                            foreach (DataRow drAbono in DtAbonos.Rows)
                            {
                                CXCService = new CuentaPorCobrarService(sessionID, Connection, Transaction);
                                // The cuenta is read again for every abono, so each cobranza
                                // starts from the state the previous one left.
                                CuentaPorCobrarInfo CxC = CXCService.GetDetail(idCuentaPorCobrarTit);
                                DateTime FechaAbono = (DateTime)drAbono["FechaAbono"];
                                //Generar cobranza individual
                                CobranzaFormaPagoDetail cobranzaFormaPago = new CobranzaFormaPagoDetail();

                                cobranzaFormaPago.IdCaja = sucursalInfo.IdCajaPredeterminada; //No importa la caja porque no es forma pago efectivo que es donde afecta la caja
                                cobranzaFormaPago.FormaPagoDetail = new List<FormaPagoDetail>();

                                FormaPagoDetail formaPagoDetail = new FormaPagoDetail();
                                formaPagoDetail.FormaPago = new FormaPagoInfo();
                                formaPagoDetail.Monto = (decimal)drAbono["MontoAbono"];
                                formaPagoDetail.Fecha = FechaAbono;
                                FormaPagoService formaPagoService = new FormaPagoService(sessionID, Connection, Transaction);

                                DeudorService deudorService = new DeudorService(sessionID, Connection, Transaction);
                                DeudorInfo deudor = deudorService.Create();
                                deudorService.GetDetail(CxC.IdDeudor, deudor);
                                // The debtor's own payment form is used when set. A debtor with
                                // IdFormaPago 0 gets the branch's form with code "01".
                                if (deudor.IdFormaPago == 0)
                                    formaPagoService.GetDetail(idSucursal, "01", formaPagoDetail.FormaPago, true);//01-Efectivo
                                else
                                    formaPagoService.GetDetail(deudor.IdFormaPago, formaPagoDetail.FormaPago, true);

                                formaPagoDetail.IdFormaPago = formaPagoDetail.FormaPago.Identity;
                                cobranzaFormaPago.FormaPagoDetail.Add(formaPagoDetail);
                                // Creates one cobranza per source abono, for its exact amount and
                                // date.
                                CXCService.GenerarAutoCobranza(CxC, cobranzaFormaPago, (decimal)drAbono["MontoAbono"], FechaAbono);

                                // Anuls the payment receipt of every cobranza with IdStatus 2 that
                                // has a line for this cuenta with exactly this amount. Abonos with
                                // equal amounts match the same cobranzas.
                                query = "UPDATE Credit.CobranzasTit SET IdComprobantePago= '------------------' WHERE IdStatus=2 AND IdCobranzaTit IN(SELECT IdCobranzaTit FROM Credit.CobranzasDet WHERE IdCuentaPorCobrarTit='" + EscapeSql(idCuentaPorCobrarTit) + "' AND Importe=" + formaPagoDetail.Monto.ToString() + ")";
                                sentence = new SentenceSQL(query, Connection, Transaction);
                                sentence.Execute();
                            }

                        }
                        // Commits the row's changes: rebuilt lines, cancelled cobranzas and new
                        // abonos together.
                        Transaction.Commit();
                    }

                }
                catch (Exception ex)
                {
                    // A failure rolls back only the current row and is rethrown, which stops the
                    // loop. Rows committed before it keep their changes.
                    Transaction.Rollback();
                    throw ex;
                }

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }
        #endregion

        #region Cancelaciones

        public DataTable GetFirmasEliminar(Guid session)
        {
            DataTable dt = new DataTable();
            try
            {
                // Both cancellation methods always use the DorrivanZalteza connection, whatever
                // the order's origin.
                Connection = DataServices.OpenConnection("DorrivanZalteza");
                ListaNegraService listaNegraService = new ListaNegraService(session, Connection);
                dt = listaNegraService.GetFirmasEliminar();
            }
            catch (Exception ex)
            {
                throw new BusinessException("No se obtuvieron las firmas a eliminar", ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dt;
        }

        public void DeleteFirma(Guid session, string IdPedidoTit, string Fecha)
        {
            try
            {
                Connection = DataServices.OpenConnection("DorrivanZalteza");
                try
                {
                    Transaction = Connection.BeginTransaction();
                    ListaNegraService listaNegraService = new ListaNegraService(session, Connection, Transaction);
                    listaNegraService.DeleteFirma(IdPedidoTit, Fecha);
                    // The deletion is committed through DataServices.CommitTransaction. Any error
                    // is wrapped with the same connection message as an open failure.
                    DataServices.CommitTransaction(Transaction);
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Error al abrir la conexión con Dorrivan", ex);
                }
                finally
                {
                    DataServices.CloseConnection(Connection);
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al abrir la conexión con Dorrivan", ex);
            }
        }
        #endregion

        #region Distribución
        /// <summary>
        /// Same loading and connection switch as GenerarCxCPedido, but each transaction's orders
        /// become distribution orders through ProcesarPedidoDistribucion. There is no stamping,
        /// e-mail or MarcarTransaccion step.
        /// </summary>
        public void GenerarPedidoDistribucion(Guid sessioID, string idPedidoTit, string codigoSucursal, int idSucursal, string origen, DateTime fecha, bool continueOnError, bool regeneraCxC, bool anticipadas, bool sincrono = false, DateTimeOffset? nuevaFecha = null)
        {
            ValidateSession(sessioID);
            try
            {
                if (idPedidoTit != null)
                    Connection = DataServices.OpenConnection(origen);
                else
                    Connection = DataServices.OpenConnection();

                PedidoService pedidoService = new PedidoService(sessioID, Connection);
                DataTable pedidos = pedidoService.LoadPedidos(idPedidoTit, fecha, codigoSucursal, anticipadas, origen);

                List<TransaccionDorrivan> Transacciones = pedidoService.TraducirPedidos(pedidos);

                if (idPedidoTit != null)
                {
                    DataServices.CloseConnection(Connection);
                    Connection = DataServices.OpenConnection();
                }

                    foreach (TransaccionDorrivan transaccion in Transacciones)
                {
                    pedidoService = new PedidoService(sessioID, Connection, Transaction);

                    VentaDorrivan ventaDorrivan = pedidoService.LoadInfoSucursal(idSucursal);
                    ventaDorrivan.Origen = origen;
                    ventaDorrivan.Regenerar = regeneraCxC;
                    ventaDorrivan.Sincrono = sincrono;
                    ventaDorrivan.IdSucursal = idSucursal;
                    ventaDorrivan.Pedidos = transaccion.Pedidos;

                    // Runs with the same Regenerar and continueOnError settings as the cuenta
                    // path, applied to distribution orders.
                    ProcesarPedidoDistribucion(sessioID, continueOnError, ventaDorrivan, nuevaFecha);

                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Mirrors ProcesarPedido for distribution: the same customer check and skip rules, then
        /// one transaction saves the distribution order and writes its id and date to the record.
        /// There is no cancellation step when Regenerar is set.
        /// </summary>
        private void ProcesarPedidoDistribucion(Guid sessionID, bool continueOnError, VentaDorrivan ventaDorrivan, DateTimeOffset? nuevaFecha = null)
        {
            try
            {
                //con la conexion del master de Onili
                foreach (PedidoInfo pedido in ventaDorrivan.Pedidos)
                {
                    PedidoService dorrivanService = new PedidoService(sessionID, Connection, Transaction);

                    try
                    {
                        // The trailing true selects the distribution variant of the tracking
                        // record. Both saves use UpdatePedidoDorrivanDistribucion.
                        pedido.PedidoDorrivan = dorrivanService.GetPedidoDorrivan(pedido.IdDocumento, pedido.Fecha, ventaDorrivan.Origen,pedido.Preventa,pedido.Reparto, true);

                        Miratix.Business.Distribucion.ClienteService clienteService = new Miratix.Business.Distribucion.ClienteService(sessionID, Connection, Transaction);
                        pedido.Cliente = clienteService.Create();
                        if (!clienteService.Exists(ventaDorrivan.IdSucursal, pedido.CodigoCliente))
                        {
                            throw new BusinessException("El cliente no fue encontrado en Onili [" + pedido.CodigoCliente + "]");
                        }
                        clienteService.GetDetail(ventaDorrivan.IdSucursal, pedido.CodigoCliente, (Miratix.Business.Distribucion.ClienteInfo)pedido.Cliente);

                        if (pedido.PedidoDorrivan.Timbrado && !ventaDorrivan.Regenerar)
                            continue;

                        // As in ProcesarPedido, without Regenerar only orders with no document id
                        // go on, so an existing distribution order is never duplicated.
                        if (!ventaDorrivan.Regenerar && (pedido.PedidoDorrivan.IdDocumento.Trim() != string.Empty))
                            continue;


                        // The distribution order is built in memory before the transaction. Only
                        // the save and the record update are transactional.
                        Miratix.Business.Distribucion.PedidoInfo pedidoDist = dorrivanService.GenerarPedidoDistribucion(ventaDorrivan.IdCFDSerie, ventaDorrivan.IdSucursal, pedido, nuevaFecha);

                        //con la conexion del master de Onili
                        try
                        {
                            Transaction = Connection.BeginTransaction();

                            Miratix.Business.Distribucion.PedidoService distribucionPedidoService = new Miratix.Business.Distribucion.PedidoService(sessionID, Connection, Transaction);

                            pedidoDist = distribucionPedidoService.Update(pedidoDist);
                            
                            PedidoService pedidoService = new PedidoService(sessionID, Connection, Transaction);

                            // The record keeps the saved order's Identity and FechaSys, the values
                            // the skip rule checks on later runs.
                            pedido.PedidoDorrivan.IdDocumento = pedidoDist.Identity;
                            pedido.PedidoDorrivan.FechaDocumento = pedidoDist.FechaSys;
                            
                            pedidoService.UpdatePedidoDorrivanDistribucion(pedido.PedidoDorrivan);
                            Transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            Transaction.Rollback();
                            throw new BusinessException("Error al registrar el pedido [" + pedido.IdDocumento + "]", ex);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (pedido.PedidoDorrivan != null)
                            pedido.PedidoDorrivan.Error = ex.ToString();

                        if (!continueOnError)
                            throw new BusinessException("Error al generar el pedido [" + pedido.IdDocumento + "]", ex);

                        EventLog.WriteEntry("Pedidos. No se logro generar el pedido [" + pedido.IdDocumento + "].\r\n" + ex.ToString(), EventLogType.Error);
                    }
                    finally
                    {
                        // The record is saved after every order, including skipped and failed
                        // ones, so its Error text is kept.
                        if (pedido.PedidoDorrivan != null)
                            dorrivanService.UpdatePedidoDorrivanDistribucion(pedido.PedidoDorrivan);
                    }
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
        }


        /// <summary>
        /// Runs the kiosk ticket update in a single transaction on the default connection. Any
        /// error rolls it back before HandlException.
        /// </summary>
        public void ActualizarTicketKiosko(Guid sessionID) {
            try
            {
                Connection = DataServices.OpenConnection();
                Transaction = Connection.BeginTransaction();
                PedidoService pedidoService = new PedidoService(sessionID, Connection, Transaction);
                pedidoService.ActualizarTicketKiosko();
                Transaction.Commit();
            }
            catch (Exception ex)
            {
                Transaction.Rollback();
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        
        }       
        #endregion
    }
}
