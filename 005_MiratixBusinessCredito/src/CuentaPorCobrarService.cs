/*
 * Manages receivable documents from creation to cancellation. Each one has a header, lines, taxes,
 * payment forms and related fiscal vouchers, stored through stored procedures and table functions
 * in the "Credit" schema. Almost every helper service and SQL object is built on the connection
 * and transaction given to the constructor, so a whole workflow step succeeds or fails as one
 * unit. Workflow hooks connect the pieces: the "INVOICE" activity generates the invoice and
 * settles rounding differences against the fiscal voucher, and "APPLY" charges the total to the
 * debtor's account statement. Cancelling either activity, or a broadcast saying a voucher was
 * cancelled, reverses that work in the opposite order. Automatic collections for receivables with
 * payment condition "E" may be reduced by the debtor's loan profiles, and those adjustments are
 * recorded so they can be queried later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Miratix.Kernel.Business;
using static Miratix.Kernel.Server;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Common;
using Miratix.Kernel.Notification;
using Miratix.Kernel.Security;
using Miratix.Business.Contabilidad;
using Miratix.Business;
using Miratix.Business.Inventario;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// The base document service is configured through the constructor with the schema, header
    /// table, detail table, document type key and identity column. The overrides below add the
    /// columns and child rows that the base type does not handle. As an IBroadcastReceiver, the
    /// class also reacts to notifications in HandledReceiver.
    /// </summary>
    public class CuentaPorCobrarService : DocumentService<CuentaPorCobrarInfo, CuentaPorCobrarDetail>, IBroadcastReceiver
    {
        # region Forma de Pago
        /// <summary>
        /// Replaces the full set of payment forms for a receivable. Existing rows are deleted first
        /// and then every entry with a positive amount is inserted, so an empty list clears them
        /// all. Any failure is wrapped in a BusinessException carrying the receivable id. The
        /// delete and the inserts are not atomic on their own; a failure midway leaves a partial
        /// set unless the caller's transaction is rolled back.
        /// </summary>
        public void UpdateFormaPago(string IdCuentaPorCobrarTit, List<FormaPagoDetail> Pagos)
        {
            try
            {
                // Deleting before inserting makes repeated calls with the same list produce the
                // same rows instead of duplicates.
                this.DeleteFormasPago(IdCuentaPorCobrarTit);
                foreach (FormaPagoDetail Pago in Pagos)
                {
                    // Entries whose amount is zero or negative are silently skipped. For example,
                    // amounts 100, 0 and 50 store two rows.
                    if (Pago.Monto > 0)
                    {
                        // A fresh StoredProcedure per entry keeps each call's parameter collection
                        // separate; reusing one object would accumulate duplicate parameter names.
                        StoredProcedure spImpDetUPD = new StoredProcedure("Credit", "CuentasPorCobrarFormaPagoUPD", this.Connection, this.Transaction);
                        spImpDetUPD.Parameters.Add("@IdCuentaPorCobrarTit", DbType.String).Value = IdCuentaPorCobrarTit;
                        spImpDetUPD.Parameters.Add("@IdFormaPago", DbType.Int32).Value = Pago.IdFormaPago;
                        spImpDetUPD.Parameters.Add("@Monto", DbType.Decimal).Value = Pago.Monto;
                        spImpDetUPD.Parameters.Add("@Cambio", DbType.Decimal).Value = Pago.Cambio;
                        spImpDetUPD.Parameters.Add("@Referencia", DbType.String).Value = Pago.Referencia;
                        spImpDetUPD.Parameters.Add("@UpdateHeader", DbType.Boolean).Value = false; /// No actualizar la fecha de modificacion del encabezado
                        spImpDetUPD.Execute();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar las formas de pago de la Cuenta por Cobrar " + IdCuentaPorCobrarTit, ex);
            }
        }
        /// <summary>
        /// Removes every payment-form row of the receivable. UpdateFormaPago relies on this to
        /// reset the set before rewriting it.
        /// </summary>
        private void DeleteFormasPago(string IdCuentaPorCobrarTit)
        {
            try
            {
                StoredProcedure spImpDelete = new StoredProcedure("Credit", "CuentasPorCobrarFormasPagoDEL", this.Connection, this.Transaction);
                spImpDelete.Parameters.Add("@IdCuentaPorCobrarTit", DbType.String).Value = IdCuentaPorCobrarTit;
                spImpDelete.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar las formas de pago de la cuenta por cobrar " + IdCuentaPorCobrarTit, ex);
            }
        }
        #endregion
        #region Comprobantes Relacionados
        /// <summary>
        /// Rewrites the related vouchers using the same delete-then-insert pattern, but with no
        /// filter, so every list entry is stored. Only id, date and relation type are sent. The
        /// UUID seen on loaded entries comes back from LoadComprobantesRelacionados, which is why
        /// Update reloads the list after saving.
        /// </summary>
        public void SaveComprobantesRelacionados(string IdCuentaPorCobrarTit, List<CuentaPorCobrarComprobanteRel> Documentos)
        {
            try
            {
                this.DeleteComprobantesRelacionados(IdCuentaPorCobrarTit);
                foreach (CuentaPorCobrarComprobanteRel crr in Documentos)
                {
                    StoredProcedure spImpDetUPD = new StoredProcedure("Credit", "CuentasPorCobrarComprobantesRelUPD", this.Connection, this.Transaction);
                    spImpDetUPD.Parameters.Add("@IdCuentaPorCobrarTit", DbType.String).Value = IdCuentaPorCobrarTit;
                    spImpDetUPD.Parameters.Add("@IdComprobante", DbType.String).Value = crr.IdComprobante;
                    spImpDetUPD.Parameters.Add("@FechaComprobante", DbType.DateTime).Value = crr.FechaComprobante;
                    spImpDetUPD.Parameters.Add("@TipoRelacion", DbType.String).Value = crr.TipoRelacion;
                    spImpDetUPD.Execute();
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar los documentos Relacionados de la Cuenta por Cobrar " + IdCuentaPorCobrarTit, ex);
            }
        }
        /// <summary>
        /// Deletes all related-voucher rows for the receivable so the following inserts start from
        /// nothing.
        /// </summary>
        private void DeleteComprobantesRelacionados(string IdCuentaPorCobrarTit)
        {
            try
            {
                StoredProcedure spImpDelete = new StoredProcedure("Credit", "CuentasPorCobrarComprobantesRelDEL", this.Connection, this.Transaction);
                spImpDelete.Parameters.Add("@IdCuentaPorCobrarTit", DbType.String).Value = IdCuentaPorCobrarTit;
                spImpDelete.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar documentos Relacionados de la cuenta por cobrar " + IdCuentaPorCobrarTit, ex);
            }
        }

        /// <summary>
        /// Appends the related vouchers returned by the table function to
        /// CXC.ComprobantesRelacionados without clearing it first, so a second call duplicates
        /// entries unless the caller clears the list, as Update does. The header date is sent as
        /// its short date string, so only the date part is used. Each UUID column is parsed as a
        /// Guid, and text that is not a Guid makes the constructor throw.
        /// </summary>
        private void LoadComprobantesRelacionados(CuentaPorCobrarInfo CXC)
        {
            FunctionSQL fnImpuestos = new FunctionSQL("Credit", "fxCuentasPorCobrarTitRelacionesDetail", Connection, Transaction);
            fnImpuestos.Parameters.Add("@IdCuentaPorCobrarTit", DbType.String).Value = CXC.Identity;
            fnImpuestos.Parameters.Add("@Fecha", DbType.DateTime).Value = CXC.FechaSys.ToShortDateString();
            DataTable crrs = fnImpuestos.GetTable();

            foreach (DataRow r in crrs.Rows)
            {
                CuentaPorCobrarComprobanteRel crrNew = new CuentaPorCobrarComprobanteRel();
                crrNew.IdComprobante = r["IdComprobante"].ToString();
                crrNew.FechaComprobante = (DateTime)r["FechaComprobante"];
                crrNew.TipoRelacion = r["TipoRelacion"].ToString();
                crrNew.UUID = new Guid(r["UUID"].ToString());
                CXC.ComprobantesRelacionados.Add(crrNew);
            }
        }
        #endregion

        /// <summary>
        /// Returns the raw table of receivables pending invoicing for a branch, actor and date
        /// range, exactly as the function delivers it. Any error is wrapped in a BusinessException.
        /// </summary>
        public DataTable LoadFacturacionPendiente(int IdSucursal, string TipoActor, int IdActor, DateTime FechaIni, DateTime FechaFin)
        {
            try
            {
                FunctionSQL fxList = new FunctionSQL("Credit", "fxCuentasPorCobrarFacturacionPendienteList", Connection, Transaction);
                fxList.Parameters.Add("@IdSucursal", DbType.Int32).Value = IdSucursal;
                fxList.Parameters.Add("@TipoActor", DbType.String).Value = TipoActor;
                fxList.Parameters.Add("@IdActor", DbType.Int32).Value = IdActor;
                fxList.Parameters.Add("@FechaIni", DbType.DateTime).Value = FechaIni;
                fxList.Parameters.Add("@FechaFin", DbType.DateTime).Value = FechaFin;
                return fxList.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de cuentas por cobrar a facturar: ", ex);
            }
        }
        /// <summary>
        /// Invoices a single receivable. It must not already carry a voucher id and must have a CFD
        /// series. The receivable is passed to GeneraFactura as a one-element list, and the new
        /// voucher id and date are copied onto the in-memory object. Any rounding difference
        /// against the voucher total is then settled, and a draft is activated. Every exception,
        /// including the BusinessExceptions raised here, is wrapped again under "Problemas al
        /// facturar".
        /// </summary>
        public FacturaInfo Facturar(CuentaPorCobrarInfo CxC)
        {
            try
            {
                FacturaInfo Factura = null;
                // A receivable with a blank voucher id passes. A null id throws a
                // NullReferenceException when Trim is called, which the catch then wraps.
                if (CxC.IdComprobanteTit.Trim() != string.Empty)
                    throw new BusinessException("La cuenta por cobrar ya tiene un Comprobante Fiscal asignado");

                DeudorService deudorServ = new DeudorService(this.SessionID, this.Connection, this.Transaction);
                DeudorInfo Deudor = new DeudorInfo();
                // The debtor is read from the cache only to obtain the taxpayer id that
                // GeneraFactura needs.
                Deudor = deudorServ.GetDetailFromCache(CxC.IdDeudor);

                List<string> CxCs = new List<string>();
                CxCs.Add(CxC.Identity);
                if (CxC.IdCFDSerie > 0)
                {
                    // Empty payment method and bank account are passed. The list holds only this
                    // receivable, so the invoice has exactly one detail.
                    Factura = GeneraFactura(CxC.IdCFDSerie, "", "", CxC.IdSucursal, Deudor.IdContribuyente, CxCs);
                    CxC.IdComprobanteTit = Factura.ComprobanteFiscal.Identity;
                    CxC.FechaComprobante = Factura.ComprobanteFiscal.FechaSys;

                    // The invoice just generated is passed along, but RedondeoPorDiferenciaFiscal
                    // does not read its argument; it generates its own voucher for the comparison.
                    RedondeoPorDiferenciaFiscal(CxC, Factura);
                }
                else
                    throw new BusinessException("La cuenta por cobrar " + CxC.Identity + " no tiene asignada una serie de facturación.");

                // Only a receivable still in draft is activated. Receivables already past draft
                // keep their status.
                if (CxC.Status == DocumentStatus.BORRADOR) { this.Activate(CxC.Identity); }
                return Factura;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Problemas al facturar: ", ex);
            }
        }

        /// <summary>
        /// Reconciles the receivable total with the fiscal voucher total, but only when the company
        /// has both a rounding collection type and a rounding concept item configured. It generates
        /// a one-line invoice for the receivable and compares totals. If the receivable is higher
        /// and sitting in the APPLY step with a positive balance, the difference is collected
        /// automatically. If it is lower, a rounding line for the difference is added and the
        /// receivable is saved. Equal totals change nothing. The returned object is the possibly
        /// updated receivable. The Factura argument is overwritten before use, which is why callers
        /// may pass null.
        /// </summary>
        public CuentaPorCobrarInfo RedondeoPorDiferenciaFiscal(CuentaPorCobrarInfo CxC, FacturaInfo Factura)
        {
            SucursalService sucServ = new SucursalService(this.SessionID, this.Connection, this.Transaction);
            SucursalInfo Sucursal = sucServ.GetDetailFromCache(CxC.IdSucursal);
            EmpresaService empServ = new EmpresaService(this.SessionID, this.Connection, this.Transaction);
            EmpresaInfo Empresa = empServ.GetDetailFromCache(Sucursal.IdCompany);
            if (Empresa.IdCobroTipoRedondeoComprobante > 0 && Empresa.IdConceptoItemRedondeoComprobante > 0)
            {
                // A new invoice for this receivable alone replaces the argument, so the comparison
                // always uses a voucher built from the receivable's current lines.
                Factura = new FacturaInfo();
                Factura.IdEmpresa = Empresa.Identity;
                Factura.IdDeudor = CxC.IdDeudor;
                Factura.IdSucursal = Sucursal.Identity;
                FacturaDetail Detalle = new FacturaDetail();
                Detalle.CuentaPorCobrar = CxC;
                Detalle.SetAdded();
                Factura.Details.Add(Detalle);

                FacturaService facServ = new FacturaService(this.SessionID, this.Connection, this.Transaction);
                // The generation time is the current UTC instant moved back two hours. What the
                // third argument does belongs to FacturaService.
                Factura = facServ.Generar(DateTimeOffset.UtcNow.AddHours(-2), Factura, true);
                // For example, a receivable total of 100.03 against a voucher of 100.00 takes this
                // branch with a difference of 0.03. A total of 99.98 falls to the else branch with
                // 0.02.
                if (CxC.Total > Factura.ComprobanteFiscal.Total)
                {
                    // Outside the APPLY step, or when nothing is owed, a surplus on the receivable
                    // is left as it is and no collection is made.
                    if (CxC.CurrentStep.Tag == "APPLY" && CxC.Saldo > 0)
                    {
                        DeudorInfo Deudor = new DeudorInfo();
                        DeudorService Dser = new DeudorService(SessionID, Connection, Transaction);
                        Dser.GetDetail(CxC.IdDeudor, Deudor, false);
                        int IdFormaPago = Deudor.IdFormaPago;

                        FormaPagoDetail fp = new FormaPagoDetail();
                        fp.FormaPago = new FormaPagoInfo();
                        fp.Monto = CxC.Total - Factura.ComprobanteFiscal.Total;

                        FormaPagoService fs = new FormaPagoService(SessionID, Connection, Transaction);
                        // A debtor with no default payment form falls back to the branch's payment
                        // form with code "01". Otherwise the configured one is read from the
                        // cache.
                        if (IdFormaPago == 0)
                            fs.GetDetail(CxC.IdSucursal, "01", fp.FormaPago, true);
                        else
                            fp.FormaPago = fs.GetDetailFromCache(IdFormaPago);

                        fp.IdFormaPago = fp.FormaPago.Identity;

                        CobranzaService cobServ = new CobranzaService(SessionID, Connection, Transaction);
                        CobranzaInfo Cobranza = new CobranzaInfo();

                        // The collection detail pays exactly the difference against this
                        // receivable and leaves a final balance of zero on that detail.
                        CobranzaDetail ImpCobranza = new CobranzaDetail();
                        ImpCobranza.IdCuentaPorCobrarTit = CxC.Identity;
                        ImpCobranza.FechaCuentaPorCobrar = CxC.FechaSys;
                        ImpCobranza.Importe = CxC.Total - Factura.ComprobanteFiscal.Total;
                        ImpCobranza.SaldoFin = 0;
                        ImpCobranza.SetAdded();
                        Cobranza.Details.Add(ImpCobranza);
                        Cobranza.FormasPagosDetails.Add(fp);

                        // The same payment-form list is wrapped together with the branch's default
                        // cash register, because Aplicar takes the form of payment separately from
                        // the collection.
                        CobranzaFormaPagoDetail FormaPago = new CobranzaFormaPagoDetail();
                        FormaPago.FormaPagoDetail = Cobranza.FormasPagosDetails;
                        FormaPago.IdCaja = Sucursal.IdCajaPredeterminada;

                        /// Setear Información Faltante
                        Cobranza.FechaAfectacion = CxC.FechaAfectacion;
                        Cobranza.CondicionesPago = CxC.CondicionesPago;
                        Cobranza.IdCaja = Sucursal.IdCajaPredeterminada;
                        Cobranza.IdCobroTipo = Empresa.IdCobroTipoRedondeoComprobante;
                        Cobranza.IdSucursal = CxC.IdSucursal;
                        Cobranza.Observaciones = "Cobranza Automatica por redondeo de diferencias con comprobante[" + Factura.ComprobanteFiscal.Identity + "]";
                        Cobranza.ReferenciaAlf = Factura.ComprobanteFiscal.Identity;

                        cobServ = new CobranzaService(this.SessionID, this.Connection, this.Transaction);
                        // The order matters. Update persists the collection and gives it its
                        // identity, Activate needs that identity, and Aplicar then posts the
                        // payment.
                        Cobranza = cobServ.Update(Cobranza);
                        cobServ.Activate(Cobranza.Identity);
                        cobServ.Aplicar(Cobranza, FormaPago);
                        // Only the in-memory balance is updated here. With a total of 100.03 and a
                        // collection of 0.03, Saldo becomes 100.00. CancelarCobranzaRedondeo later
                        // relies on that gap equalling the collection total.
                        CxC.Saldo = CxC.Total - Cobranza.Total;
                    }
                }
                else if (CxC.Total < Factura.ComprobanteFiscal.Total)
                {
                    // A separate service instance on the same connection and transaction saves the
                    // receivable with the added line.
                    CuentaPorCobrarService cxcserv2 = new CuentaPorCobrarService(this.SessionID, this.Connection, this.Transaction);
                    CuentaPorCobrarDetail FactDet = new CuentaPorCobrarDetail();
                    FactDet.IdConcepto = Empresa.IdConceptoItemRedondeoComprobante;
                    // The rounding line uses the placeholder code "---", a blank product key and
                    // quantity 1, so its unit price equals the whole difference.
                    FactDet.CodigoConcepto = "---";
                    FactDet.DescripcionConcepto = "Redondeo contra comprobante fiscal";
                    FactDet.PrecioUnitario = Factura.ComprobanteFiscal.Total - CxC.Total;
                    FactDet.Cantidad = 1;
                    FactDet.ClaveProductoServicio = "";
                    FactDet.SetAdded();
                    CxC.Details.Add(FactDet);
                    // The receivable is replaced by the saved result, so the caller receives the
                    // persisted version including the new line.
                    CxC = cxcserv2.Update(CxC);
                }
            }
            return CxC;
        }

        /// <summary>
        /// Builds one invoice with a detail for each receivable id, loading each receivable in full
        /// through GetDetail. When at least one detail exists, the invoice is generated through
        /// FacturaService, and each receivable is then linked to the resulting fiscal voucher and
        /// invoice. An empty id list returns an ungenerated invoice that holds only the branch id.
        /// </summary>
        public FacturaInfo GeneraFactura(int IdCFDSerie, string CodigoMetodoPago, string CuentaBanco, int IdSucursal, int IdContribuyente, List<string> CuentasPorCobrar)
        {
            FacturaService fserv = new FacturaService(SessionID, Connection, Transaction);
            FacturaInfo Factura = new FacturaInfo();
            Factura.IdSucursal = IdSucursal;

            CuentaPorCobrarInfo Receivable = new CuentaPorCobrarInfo();
            CuentaPorCobrarService CxCs = new CuentaPorCobrarService(this.SessionID);
            foreach (string d in CuentasPorCobrar)
            {
                Receivable = new CuentaPorCobrarInfo();
                // Each receivable is read through a service bound to the current connection and
                // transaction, so rows written earlier in the same transaction are visible.
                CxCs = new CuentaPorCobrarService(this.SessionID, this.Connection, this.Transaction);
                Receivable = CxCs.GetDetail(d);
                FacturaDetail Detalle = new FacturaDetail();
                Detalle.CuentaPorCobrar = Receivable;
                Detalle.SetAdded();
                Factura.Details.Add(Detalle);
            }
            // Generar runs only when there is something to invoice, so an empty list causes no
            // database writes.
            if (Factura.Details.Count > 0)
            {
                Factura = fserv.Generar(Factura);
                // Linking runs after generation because it needs both the voucher identity and the
                // invoice identity that Generar produces.
                foreach (string d in CuentasPorCobrar)
                {
                    StoredProcedure spUPD = new StoredProcedure("Credit", "CuentasPorCobrarComprobanteSet", this.Connection, this.Transaction);
                    spUPD.Parameters.Add("@IdCuentaPorCobrarTit", DbType.String).Value = d;
                    spUPD.Parameters.Add("@IdComprobante", DbType.String).Value = Factura.ComprobanteFiscal.Identity;
                    spUPD.Parameters.Add("@IdFactura", DbType.String).Value = Factura.Identity;
                    spUPD.Execute();
                }
            }
            return Factura;
        }

        /// <summary>
        /// Replaces the fiscal voucher of an already invoiced receivable. A stamped voucher is
        /// cancelled first as a substitution. An unstamped voucher can only be replaced once 72
        /// hours have passed since its affect date. The new voucher id is then written to the
        /// invoice and to every receivable on it. BusinessExceptions pass through unchanged and any
        /// other exception is wrapped.
        /// </summary>
        public FacturaInfo RegenerarFactura(CuentaPorCobrarInfo CxC)
        {
            try
            {
                FacturaService fserv = new FacturaService(this.SessionID, this.Connection, this.Transaction);
                FacturaInfo Factura = fserv.GetDetail(CxC.IdFactura);

                Miratix.Business.Contabilidad.ComprobanteFiscalService csrv = new Miratix.Business.Contabilidad.ComprobanteFiscalService(this.SessionID, this.Connection, this.Transaction);

                // The status check runs after the invoice is loaded, so an invoice id that cannot
                // be loaded fails before a cancelled receivable is detected.
                if (CxC.Status == DocumentStatus.CANCELADO)
                    throw new BusinessException("No puedes sustituir una cuenta por pagar cancelada");

                /// Fijar si ya fue timbrado solo se quiere regenerar
                if (Factura.ComprobanteFiscal.TimbreFiscal.UUID.Trim() != "")
                    csrv.Cancelar(Factura.ComprobanteFiscal.Identity, true); // Cancelacion por sustituicion
                else if (Factura.ComprobanteFiscal.FechaAfectacion.AddHours(72) > DateTime.Now)
                    throw new BusinessException("El comprobante original no ha sido timbrado y aun no han transcurrido 72 horas para poder sustituirlo");

                Factura = fserv.RegenerarComprobante(Factura);

                // The invoice row is located by its identity and FechaSys and pointed at the
                // regenerated voucher.
                StoredProcedure spUPDF = new StoredProcedure("Credit", "FacturasComprobanteUPD", this.Connection, this.Transaction);
                spUPDF.Parameters.Add("@ID", DbType.String).Value = Factura.Identity;
                spUPDF.Parameters.Add("@FechaSys", DbType.DateTime).Value = Factura.FechaSys;
                spUPDF.Parameters.Add("@IdComprobante", DbType.String).Value = Factura.ComprobanteFiscal.Identity;
                spUPDF.Execute();

                // Every receivable grouped in the invoice receives the new voucher id, not only
                // the one passed in.
                foreach (FacturaDetail d in Factura.Details)
                {
                    StoredProcedure spUPD = new StoredProcedure("Credit", "CuentasPorCobrarTitComprobanteUPD", this.Connection, this.Transaction);
                    spUPD.Parameters.Add("@ID", DbType.String).Value = d.CuentaPorCobrar.Identity;
                    spUPD.Parameters.Add("@FechaSys", DbType.DateTime).Value = d.CuentaPorCobrar.FechaSys;
                    spUPD.Parameters.Add("@IdComprobante", DbType.String).Value = Factura.ComprobanteFiscal.Identity;
                    spUPD.Execute();
                }
                return Factura;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar la factura", ex);
            }
        }

        /// <summary>
        /// Loads an invoice and makes sure its first detail carries the full receivable object.
        /// This is done only when that object is missing and the detail has a receivable id. Other
        /// details are left as loaded, and an invoice with no details is returned unchanged.
        /// </summary>
        public FacturaInfo CargarFactura(string idFactura)
        {
            try
            {
                FacturaService fs = new FacturaService(this.SessionID, this.Connection, this.Transaction);
                FacturaInfo F = fs.GetDetail(idFactura);
                if (F.Details.Count > 0)
                {
                    if (F.Details.First().CuentaPorCobrar == null && F.Details.First().IdCuentaPorCobrarTit.Trim() != string.Empty)
                    {
                        CuentaPorCobrarService CxCs = new CuentaPorCobrarService(this.SessionID, this.Connection, this.Transaction);
                        F.Details.First().CuentaPorCobrar = CxCs.GetDetail(F.Details.First().IdCuentaPorCobrarTit);
                    }
                }
                return F;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al generar la adenda", ex);
            }
        }

        /// <summary>
        /// Asks the database whether a receivable already exists for a source document on a date.
        /// The date is sent as its short date string, so the time is ignored. The scalar is cast
        /// straight to bool, and any error, including a failed cast, is wrapped in a
        /// BusinessException.
        /// </summary>
        public bool ExistsByDocumentRef(string IdDocumentoRef, DateTime Fecha)
        {
            bool answer = false;
            try
            {
                FunctionSQL fxList = new FunctionSQL("Credit", "fxCuentasPorCobrarExistByDocumentRef", this.Connection, this.Transaction);
                fxList.Parameters.Add("@IdDocumentoRef", DbType.String).Value = IdDocumentoRef;
                fxList.Parameters.Add("@FechaDocumentoRef", DbType.String).Value = Fecha.ToShortDateString();
                answer = (bool)fxList.GetScalar();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de cuentas por cobrar a facturar: ", ex);
            }
            return answer;
        }

        /// <summary>
        /// Finds the receivable created from a source document and returns it fully loaded. A
        /// DBNull result raises a "not found" BusinessException, which passes through unwrapped
        /// like any other BusinessException. Any other error is wrapped.
        /// </summary>
        public CuentaPorCobrarInfo GetCuentaPorCobrarByDocumentRef(string idDocumento, DateTime fecha)
        {
            try
            {
                FunctionSQL fxList = new FunctionSQL("Credit", "fxCuentasPorCobrarByDocumentRef", this.Connection, this.Transaction);
                fxList.Parameters.Add("@IdDocumentoRef", DbType.String).Value = idDocumento;
                fxList.Parameters.Add("@FechaDocumentoRef", DbType.DateTime).Value = fecha;
                object id = fxList.GetScalar();

                if (id == DBNull.Value)
                    throw new BusinessException("No se encotró la cuenta por cobrar del documento [" + idDocumento + "]");

                return this.GetDetail(id.ToString());
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al consultar le cuenta por cobrar", ex);
            }
        }

        /// <summary>
        /// Charges the statement on the date part of the receivable's affect date. The date's time
        /// is dropped.
        /// </summary>
        public bool CargoEstadoCuenta(CuentaPorCobrarInfo Documento)
        {
            return CargoEstadoCuenta(Documento, Documento.FechaAfectacion.DateTime.Date);
        }

        /// <summary>
        /// Settles any fiscal rounding difference first, so the charge uses the document returned
        /// by RedondeoPorDiferenciaFiscal. It then writes a positive movement for the receivable
        /// total under the credit-sale concept. That concept id is read from configuration on every
        /// call, and int.Parse throws if the value is missing or not numeric.
        /// </summary>
        public bool CargoEstadoCuenta(CuentaPorCobrarInfo Documento, DateTime FechaMovimientoEdoCta)
        {
            Documento = RedondeoPorDiferenciaFiscal(Documento, null);

            int IdConceptoVentaCredito = int.Parse(Miratix.Kernel.Server.Configuration.GetValue("Configuracion/Credito/Conceptos", "VentaCredito"));
            EstadoCuentaUpdate(FechaMovimientoEdoCta, Documento.Identity, Documento.IdDeudor, IdConceptoVentaCredito, Documento.Serie, Documento.FolioFactura, Documento.Total, Documento.Observaciones, Documento.IdCobranzaTit, Documento.FechaCobranza);
            return true;
        }

        /// <summary>
        /// Metodo utilizado para cancelar el estado de cuenta cuando se cancela la cuenta por cobrar
        /// </summary>
        /// <param name="Documento"></param>
        /// <returns></returns>
        public bool CancelarCargoEstadoCuenta(CuentaPorCobrarInfo Documento)
        {
            // Reverses the charge dated today.
            return CancelarCargoEstadoCuenta(Documento, DateTime.Today);
        }

        /// <summary>
        /// Reverses a statement charge by writing the negative total, but only while nothing has
        /// been paid. For example, Total 500 with Saldo 500 writes -500, while Saldo 300 throws.
        /// The exception is a plain Exception, not a BusinessException.
        /// </summary>
        public bool CancelarCargoEstadoCuenta(CuentaPorCobrarInfo Documento, DateTime FechaCancelacion)
        {
            if (Documento.Total != Documento.Saldo)
                throw new Exception("El Saldo del Documento [" + Documento.Serie + "-" + Documento.FolioFactura.ToString() + "] ya ha tenido abonos. Intente cancelar " +
                    "los abonos realizados para poder cancelar el documento");

            int IdConceptoVentaCredito = int.Parse(Miratix.Kernel.Server.Configuration.GetValue("Configuracion/Credito/Conceptos", "VentaCredito"));
            EstadoCuentaUpdate(FechaCancelacion, Documento.Identity, Documento.IdDeudor, IdConceptoVentaCredito, Documento.Serie, Documento.FolioFactura, Documento.Total * -1, Documento.Observaciones, Documento.IdCobranzaTit, Documento.FechaCobranza);
            return true;
        }

        /// <summary>
        /// Writes a statement movement with the concept and amount exactly as given and empty
        /// observations, so the caller chooses the concept and the sign.
        /// </summary>
        public bool AbonoEstadoCuenta(DateTime FechaMovimiento, int IdConcepto, string IdCuentaPorCobrar, int IdDeudor, string Serie, long Factura, decimal Importe, string IdCobranzaTit, DateTime FechaCobranza)
        {
            EstadoCuentaUpdate(FechaMovimiento, IdCuentaPorCobrar, IdDeudor, IdConcepto, Serie, Factura, Importe, "", IdCobranzaTit, FechaCobranza);
            return true;
        }

        /// <summary>
        /// Applies the same unpaid-balance rule as CancelarCargoEstadoCuenta and writes the same
        /// negative credit-sale movement dated today. The result is identical to
        /// CancelarCargoEstadoCuenta(Documento).
        /// </summary>
        public bool CancelarAbonoEstadoCuenta(CuentaPorCobrarInfo Documento)
        {
            if (Documento.Total != Documento.Saldo)
                throw new Exception("El Saldo del Documento [" + Documento.Serie + "-" + Documento.FolioFactura.ToString() + "] ya ha tenido abonos. Intente cancelar los abonos realizados para poder cancelar el documento");

            int IdConceptoVentaCredito = int.Parse(Miratix.Kernel.Server.Configuration.GetValue("Configuracion/Credito/Conceptos", "VentaCredito"));
            EstadoCuentaUpdate(DateTime.Today, Documento.Identity, Documento.IdDeudor, IdConceptoVentaCredito, Documento.Serie, Documento.FolioFactura, Documento.Total * -1, Documento.Observaciones, Documento.IdCobranzaTit, Documento.FechaCobranza);
            return true;
        }

        /// <summary>
        /// Inserts one account-statement row. The receivable's series goes into ReferenciaAlf and
        /// its invoice folio into ReferenciaNum. The id parameter is sent as 0 with input/output
        /// direction.
        /// </summary>
        private void EstadoCuentaUpdate(DateTime FechaMovimiento, string IdCuentaPorCobrarTit, int IdDeudor, int IdConcepto, string ReferenciaAlf, long ReferenciaNum, decimal Importe, string Observaciones, string IdCobranzaTit, DateTime FechaCobranza)
        {
            StoredProcedure spUPD = new StoredProcedure("Credit", "EstadosCuentaUPD", this.Connection, this.Transaction);
            spUPD.Parameters.Add("@IdEstadoCuenta", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
            spUPD.Parameters.Add("@Fecha", DbType.DateTime).Value = FechaMovimiento;
            spUPD.Parameters.Add("@IdCuentaPorCobrarTit", DbType.String).Value = IdCuentaPorCobrarTit;
            spUPD.Parameters.Add("@IdDeudor", DbType.Int32).Value = IdDeudor;
            spUPD.Parameters.Add("@IdConcepto", DbType.Int32).Value = IdConcepto;
            spUPD.Parameters.Add("@ReferenciaAlf", DbType.String).Value = ReferenciaAlf;
            spUPD.Parameters.Add("@ReferenciaNum", DbType.Int64).Value = ReferenciaNum;
            spUPD.Parameters.Add("@Importe", DbType.Decimal).Value = Importe;
            spUPD.Parameters.Add("@Observaciones", DbType.String).Value = Observaciones;
            spUPD.Parameters.Add("@IdCobranzaTit", DbType.String).Value = IdCobranzaTit;
            spUPD.Parameters.Add("@FechaCobranza", DbType.DateTime).Value = FechaCobranza;
            spUPD.Execute();
        }

        /// <summary>
        /// Buscara las cuentas por cobrar por IdBranch, Keyword y IdDeudor en el caso de ambos seran "?"
        /// </summary>
        public List<CuentaPorCobrarItem> SearchCuentasPorCobrar(int idBranch, string keyword, int idDeudor, int idGrupoDeudor)
        {
            List<CuentaPorCobrarItem> oReturn = null;
            try
            {
                // Runs the search function for a branch, keyword, debtor and debtor group. The
                // filled table is mapped to CuentaPorCobrarItem objects by DataTableUtils.ToList,
                // and errors are wrapped in a BusinessException.
                FunctionSQL fxList = new FunctionSQL("Credit", "fxCuentasPorCobrarSearch", this.Connection, this.Transaction);
                fxList.Parameters.Add("@IdBranch", DbType.Int32).Value = idBranch;
                fxList.Parameters.Add("@Keyword", DbType.String).Value = keyword;
                fxList.Parameters.Add("@IdDeudor", DbType.Int32).Value = idDeudor;
                fxList.Parameters.Add("@IdGrupoDeudor", DbType.Int32).Value = idGrupoDeudor;

                DataTable dataTable = new DataTable();
                fxList.Fill(dataTable);
                oReturn = DataTableUtils.ToList<CuentaPorCobrarItem>(dataTable);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al buscar las cuentas por cobrar.", ex);
            }
            return oReturn;
        }
        /// <summary>
        /// Updates the addenda fields of the receivable (purchase order, remission and delivery
        /// data). It then returns the related sales orders found by receivable id in the sales
        /// orders table. Both steps run in the same transaction, and the returned table is empty
        /// when no order is linked.
        /// </summary>
        public DataTable ModificarAddenda(string IdCuentaPorCobrar, string OrdenCompra, DateTime FechaOrden, string NumRemision, DateTime FechaRemisicion, DateTime FechaEntrega)
        {
            DataTable oReturn = new DataTable();

            try
            {
                StoredProcedure spUpd = new StoredProcedure("Credit", "ModificarAddendaUPD", this.Connection, this.Transaction);
                spUpd.Parameters.Add("@IdCuentaPorCobrarTit", DbType.String).Value = IdCuentaPorCobrar;
                spUpd.Parameters.Add("@OrdenCompra", DbType.String).Value = OrdenCompra;
                spUpd.Parameters.Add("@FechaOrdenCompra", DbType.DateTime).Value = FechaOrden;
                spUpd.Parameters.Add("@NumRemision", DbType.String).Value = NumRemision;
                spUpd.Parameters.Add("@FechaRemision", DbType.DateTime).Value = FechaRemisicion;
                spUpd.Parameters.Add("@FechaEntrega", DbType.DateTime).Value = FechaEntrega;
                spUpd.Execute();

                // Recuperando la informacion del pedido relacionado
                SentenceSQL sql = new SentenceSQL("SELECT IdPedidoTit, FechaPedido, Origen FROM Sales.PedidosDorrivan WHERE IdCuentaPorCobrar = @IdCuentaPorCobrarTit", this.Connection, this.Transaction);
                sql.Parameters.Add("@IdCuentaPorCobrarTit", DbType.String).Value = IdCuentaPorCobrar;
                // The select is parameterized, and the table it returns becomes the method's
                // result.
                oReturn = sql.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al modificar los datos de la addenda", ex);
            }

            return oReturn;
        }

        /// <summary>
        /// Returns the bool that the database function gives for whether the receivable's voucher
        /// is stamped, with any error wrapped.
        /// </summary>
        public bool VerificaComprobanteTimbrado(string IdCuentaPorCobrar)
        {
            bool oReturn = false;
            try
            {
                FunctionSQL fs = new FunctionSQL("Credit", "VerificarComprobanteTimbrado", this.Connection, this.Transaction);
                fs.Parameters.Add("@IdCuentaPorCobrarTit", DbType.String).Value = IdCuentaPorCobrar;
                oReturn = (bool)fs.GetScalar();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el comprobante", ex);
            }
            return oReturn;
        }

        /// <summary>
        /// Runs the credit closing procedure for a single branch. Errors are wrapped in a
        /// BusinessException.
        /// </summary>
        public void CierreCreditos(int IdSucursal)
        {
            try
            {
                StoredProcedure fs = new StoredProcedure("Credit", "CierreCreditos", this.Connection, this.Transaction);
                fs.Parameters.Add("@IdSucursalDorrivan", DbType.Int32).Value = IdSucursal;
                fs.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el comprobante", ex);
            }
        }

        /// <summary>
        /// Runs the account-statement snapshot procedure for a date. The date is sent as its short
        /// date string, so the time part is dropped.
        /// </summary>
        public void FotografiaEstadoCuenta(DateTime Fecha)
        {
            try
            {
                StoredProcedure fs = new StoredProcedure("Credit", "EstadoCuentaFotografia", this.Connection, this.Transaction);
                fs.Parameters.Add("@Fecha", DbType.DateTime).Value = Fecha.ToShortDateString();
                fs.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al validar la fotografia del estado de cuenta.", ex);
            }
        }

        /// <summary>
        /// Records one loan adjustment made during an automatic collection. The charge is the
        /// receivable balance, and the credit is the amount calculated from the profiles. Only one
        /// of the debtor id and the group id is set by CalculaImportePerfil, and the other keeps
        /// its default value.
        /// </summary>
        public void PrestamosAfectacionesSet(string idCuentaPorCobrar, decimal cargo, ImporteCalculado importePerfil)
        {
            try
            {
                StoredProcedure fs = new StoredProcedure("Credit", "PrestamosAfectacionesINS", this.Connection, this.Transaction);
                fs.Parameters.Add("@IdCuentaPorCobrar", DbType.String).Value = idCuentaPorCobrar;
                fs.Parameters.Add("@Cargo", DbType.String).Value = cargo;
                fs.Parameters.Add("@Abono", DbType.String).Value = importePerfil.importeCalculado;
                fs.Parameters.Add("@IdDeudor", DbType.Int32).Value = importePerfil.idDeudor;
                fs.Parameters.Add("@IdGrupoDeudor", DbType.Int32).Value = importePerfil.idGrupoDeudor;
                fs.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al inserttar en Credit.PrestamosAfectaciones.", ex);
            }
        }

        /// <summary>
        /// Tells whether loan adjustments were recorded for a receivable. The scalar is cast
        /// straight to bool.
        /// </summary>
        public bool PrestamosAfectacionesExists(string idCuentaPorCobrar)
        {
            bool answer = false;
            try
            {
                FunctionSQL fxList = new FunctionSQL("Credit", "fxPrestamosAfectacionesExists", this.Connection, this.Transaction);
                fxList.Parameters.Add("@IdCuentaPorCobrar", DbType.String).Value = idCuentaPorCobrar;
                answer = (bool)fxList.GetScalar();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al buscar en Credit.PrestamosAfectaciones.", ex);
            }
            return answer;
        }

        /// <summary>
        /// Returns the loan adjustment rows recorded for a receivable, or an empty table when there
        /// are none.
        /// </summary>
        public DataTable PrestamosAfectacionesGet(string idCuentaPorCobrar)
        {
            DataTable answer = new DataTable();
            try
            {
                FunctionSQL fxList = new FunctionSQL("Credit", "fxPrestamosAfectacionesGet", this.Connection, this.Transaction);
                fxList.Parameters.Add("@IdCuentaPorCobrar", DbType.String).Value = idCuentaPorCobrar;
                fxList.Fill(answer);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al buscar en Credit.PrestamosAfectaciones.", ex);
            }
            return answer;
        }

        /// <summary>
        /// Loads the receivable and registers a cancellation request for its fiscal voucher, keyed
        /// by the voucher id, the receivable identity and the receivable date. The id of the
        /// request is returned, and any error is wrapped.
        /// </summary>
        public string RequerirCancelacion(string idCuentaPorCobrar)
        {
            try
            {
                CuentaPorCobrarInfo CXCInfo = GetDetail(idCuentaPorCobrar);

                Miratix.Business.Contabilidad.ComprobanteCancelacionService oForma = new Miratix.Business.Contabilidad.ComprobanteCancelacionService(this.SessionID, this.Connection, this.Transaction);

                Miratix.Business.Contabilidad.ComprobanteCancelacionInfo C = oForma.CancelarComprobante(CXCInfo.IdComprobanteTit, CXCInfo.Identity, CXCInfo.FechaSys);
                return C.Identity;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar la solicitud de cancelacion", ex);
            }
        }
        /// <summary>
        /// Asks the fiscal voucher service whether a cancellation is still pending for the
        /// receivable's voucher.
        /// </summary>
        public bool CancelacionPendiente(CuentaPorCobrarInfo cuentaPorCobrar)
        {
            ComprobanteFiscalService cs = new ComprobanteFiscalService(this.SessionID, this.Connection, this.Transaction);

            return cs.CancelacionPendiente(cuentaPorCobrar.IdComprobanteTit);
        }
        # region Constructores
        /// <summary>
        /// Configures the base service with the "Credit" schema, the header and detail tables, the
        /// document type key and the identity column. The connection and transaction are kept so
        /// the stored procedures and helper services created later join them. A null transaction is
        /// allowed through the shorter constructors.
        /// </summary>
        public CuentaPorCobrarService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Credit", "CuentasPorCobrarTit", "CuentasPorCobrarDet", "CREDIT_CUENTAPORCOBRAR", "IdCuentaPorCobrarTit", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public CuentaPorCobrarService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        public CuentaPorCobrarService(Guid sessionID) : this(sessionID, null) { }
        /// <summary>
        /// The internal parameterless form runs with an empty session id and no connection.
        /// </summary>
        internal CuentaPorCobrarService() : this(Guid.Empty) { }
        #endregion
        #region Cuentas por Cobrar
        public override CuentaPorCobrarInfo Create()
        {
            return new CuentaPorCobrarInfo();
        }
        /// <summary>
        /// Extends the base load, which fills DocInfo with the header row, by mapping the
        /// receivable-specific columns. Most columns are cast directly, so a DBNull in any of them
        /// throws. Only FormaPago and the order, remission and delivery dates are checked for null,
        /// and Update writes those as NULL. The method then loads the currency when IdDivisa is
        /// positive, the header tax summaries, the per-line taxes and the related vouchers.
        /// </summary>
        public override CuentaPorCobrarInfo GetDetail(string documentId)
        {
            CuentaPorCobrarInfo cuentaporcobrar = base.GetDetail(documentId);

            cuentaporcobrar.IdDeudor = (int)this.DocInfo["IdDeudor"];
            cuentaporcobrar.CondicionesPago = this.DocInfo["CondicionesPago"].ToString();
            cuentaporcobrar.IdOrigen = (int)this.DocInfo["IdOrigen"];
            cuentaporcobrar.IdConcepto = (int)this.DocInfo["IdConcepto"];
            cuentaporcobrar.Vencimiento = (DateTime)this.DocInfo["Vencimiento"];
            cuentaporcobrar.IdDocumentoRef = this.DocInfo["IdDocumentoRef"].ToString();
            cuentaporcobrar.FechaDocumentoRef = (DateTime)this.DocInfo["FechaDocumentoRef"];
            cuentaporcobrar.IdCobranzaTit = this.DocInfo["IdCobranzaTit"].ToString();
            cuentaporcobrar.FechaCobranza = (DateTime)this.DocInfo["FechaCobranza"];
            cuentaporcobrar.ReferenciaAlf = this.DocInfo["ReferenciaAlf"].ToString();
            cuentaporcobrar.ReferenciaNum = (Int64)this.DocInfo["ReferenciaNum"];
            cuentaporcobrar.IdCFDSerie = (int)this.DocInfo["IdCFDSerie"];
            cuentaporcobrar.FolioFactura = (Int64)this.DocInfo["FolioFactura"];
            // The UUID column must hold Guid text, otherwise the Guid constructor throws.
            cuentaporcobrar.UUID = new Guid(DocInfo["UUID"].ToString());
            cuentaporcobrar.Serie = this.DocInfo["Serie"].ToString();
            cuentaporcobrar.IdFactura = this.DocInfo["IdFactura"].ToString();
            cuentaporcobrar.FechaFactura = (DateTime)this.DocInfo["FechaFactura"];
            cuentaporcobrar.IdComprobanteTit = this.DocInfo["IdComprobanteTit"].ToString();
            cuentaporcobrar.FechaComprobante = (DateTime)this.DocInfo["FechaComprobante"];
            cuentaporcobrar.Saldo = (decimal)this.DocInfo["Saldo"];
            cuentaporcobrar.IdDivisa = (int)this.DocInfo["IdDivisa"];
            cuentaporcobrar.TipoCambio = (decimal)this.DocInfo["TipoCambio"];
            cuentaporcobrar.Observaciones = this.DocInfo["Observaciones"].ToString();
            cuentaporcobrar.NumPagos = (int)this.DocInfo["NumPagos"];
            cuentaporcobrar.OrdenCompra = this.DocInfo["OrdenCompra"].ToString();
            cuentaporcobrar.NumRemision = this.DocInfo["NumRemision"].ToString();
            if (this.DocInfo["FormaPago"] != DBNull.Value)
                cuentaporcobrar.FormaPago = this.DocInfo["FormaPago"].ToString();
            if (this.DocInfo["FechaOrdenCompra"] != DBNull.Value)
                cuentaporcobrar.FechaOrdenCompra = (DateTime)this.DocInfo["FechaOrdenCompra"];
            if (this.DocInfo["FechaRemision"] != DBNull.Value)
                cuentaporcobrar.FechaRemision = (DateTime)this.DocInfo["FechaRemision"];
            if (this.DocInfo["FechaEntrega"] != DBNull.Value)
                cuentaporcobrar.FechaEntrega = (DateTime)this.DocInfo["FechaEntrega"];

            if (cuentaporcobrar.IdDivisa > 0)
            {
                DivisaService divServ = new DivisaService(this.SessionID, this.Connection, this.Transaction);
                cuentaporcobrar.Divisa = divServ.GetDetailFromCache(cuentaporcobrar.IdDivisa);
            }

            ImpuestoService impServ = new ImpuestoService(this.SessionID, this.Connection, this.Transaction);
            FunctionSQL fnImpuestos = new FunctionSQL("Credit", "fxCuentasPorCobrarTitImpuestosSEL", Connection, Transaction);
            fnImpuestos.Parameters.Add("@IdDocumento", DbType.String).Value = documentId;
            DataTable table = fnImpuestos.GetTable();
            // Each header tax row becomes one summary entry, with its tax definition resolved from
            // the cache by IdImpuesto.
            foreach (DataRow row in table.Rows)
            {
                ImpuestoResumenInfo IRes = new ImpuestoResumenInfo();
                IRes.Impuesto = impServ.GetDetailFromCache((int)row["IdImpuesto"]);
                IRes.TipoAplicacion = (string)row["TipoAplicacion"];
                IRes.Importe = (decimal)row["Importe"];
                cuentaporcobrar.Impuestos.Add(IRes);
            }
            fnImpuestos = new FunctionSQL("Credit", "fxCuentasPorCobrarTitImpuestosDetail", Connection, Transaction);
            fnImpuestos.Parameters.Add("@IdDocumento", DbType.String).Value = documentId;
            DataTable dataTable = fnImpuestos.GetTable();
            foreach (CuentaPorCobrarDetail Det in cuentaporcobrar.Details)
            {
                foreach (DataRow rw in dataTable.Rows)
                {
                    if (Det.ID == (int)rw["ID"])
                    {
                        ImpuestoDetailInfo Imp = new ImpuestoDetailInfo();
                        Imp.Impuesto = impServ.GetDetailFromCache((int)rw["IdImpuesto"]);
                        Imp.TipoAplicacion = rw["TipoAplicacion"].ToString();
                        Imp.TipoFactor = rw["TipoFactor"].ToString();
                        Imp.TasaOCuota = (decimal)rw["TasaOCuota"];
                        Imp.Base = (decimal)rw["Base"];
                        Imp.Clasificacion = rw["Clasificacion"].ToString();
                        Det.Impuestos.Add(Imp);
                    }
                }
            }

            // The related vouchers are loaded last and appended to the list of the object being
            // returned.
            this.LoadComprobantesRelacionados(cuentaporcobrar);

            return cuentaporcobrar;
        }
        public override CuentaPorCobrarInfo Update(CuentaPorCobrarInfo cuentaPorCobrar)
        {
            // Adds the receivable-specific header parameters to the base update procedure. They
            // must be in place before base.Update runs, because that call executes SPUpdate.
            base.SPUpdate.Parameters.Add        ("@FechaAfectacion", DbType.DateTimeOffset).Value = cuentaPorCobrar.FechaAfectacion;
            base.SPUpdate.Parameters.Add        ("@IdDeudor", DbType.Int32).Value = cuentaPorCobrar.IdDeudor;
            base.SPUpdate.Parameters.Add        ("@CondicionesPago", DbType.String).Value = cuentaPorCobrar.CondicionesPago;
            base.SPUpdate.Parameters.Add        ("@IdOrigen", DbType.Int32).Value = cuentaPorCobrar.IdOrigen;
            base.SPUpdate.Parameters.Add        ("@IdConcepto", DbType.Int32).Value = cuentaPorCobrar.IdConcepto;
            base.SPUpdate.Parameters.Add        ("@Vencimiento", DbType.DateTime).Value = cuentaPorCobrar.Vencimiento;
            base.SPUpdate.Parameters.Add        ("@IdDocumentoRef", DbType.String).Value = cuentaPorCobrar.IdDocumentoRef;
            base.SPUpdate.Parameters.Add        ("@FechaDocumentoRef", DbType.DateTime).Value = cuentaPorCobrar.FechaDocumentoRef;
            base.SPUpdate.Parameters.Add        ("@ReferenciaAlf", DbType.String).Value = cuentaPorCobrar.ReferenciaAlf;
            base.SPUpdate.Parameters.Add        ("@ReferenciaNum", DbType.Int64).Value = cuentaPorCobrar.ReferenciaNum;
            base.SPUpdate.Parameters.Add        ("@IdCFDSerie", DbType.Int32).Value = cuentaPorCobrar.IdCFDSerie;
            base.SPUpdate.Parameters.Add        ("@SubTotal", DbType.Decimal).Value = cuentaPorCobrar.SubTotal;
            base.SPUpdate.Parameters.Add        ("@Descuentos", DbType.Decimal).Value = cuentaPorCobrar.Descuentos;
            base.SPUpdate.Parameters.Add        ("@ImpuestosTrasladados", DbType.Decimal).Value = cuentaPorCobrar.ImpuestosTrasladados;
            base.SPUpdate.Parameters.Add        ("@ImpuestosRetenidos", DbType.Decimal).Value = cuentaPorCobrar.ImpuestosRetenidos;
            base.SPUpdate.Parameters.Add        ("@Total", DbType.Decimal).Value = cuentaPorCobrar.Total;
            base.SPUpdate.Parameters.Add        ("@IdDivisa", DbType.Int32).Value = cuentaPorCobrar.IdDivisa;
            base.SPUpdate.Parameters.Add        ("@TipoCambio", DbType.Decimal).Value = cuentaPorCobrar.TipoCambio;
            base.SPUpdate.Parameters.Add        ("@Observaciones", DbType.String).Value = cuentaPorCobrar.Observaciones;
            base.SPUpdate.Parameters.Add        ("@OrdenCompra", DbType.String).Value = cuentaPorCobrar.OrdenCompra;
            base.SPUpdate.Parameters.Add        ("@NumRemision", DbType.String).Value = cuentaPorCobrar.NumRemision;
            // Como la version inicial no tiene el valor del metodo de pago
            // y solo se enviaba el valor SIN identificar, al dejarlo con ese valor es facil saber que el comprobante ya se actualizo
            // con la version 3.2 de la factura electronica y asi la applicacion de dorrivan puede identificar los comprobantes
            // generados en la version 3.3 directamente
            base.SPUpdate.Parameters.Add        ("@FormaPago", DbType.String).Value = cuentaPorCobrar.FormaPago;
            
            // A date before 1970 is stored as NULL. This includes an unset DateTime, whose year is
            // 1. GetDetail reads NULL back by leaving the property untouched.
            if (cuentaPorCobrar.FechaOrdenCompra.Year < 1970)
                base.SPUpdate.Parameters.Add    ("@FechaOrdenCompra", DbType.DateTime).Value = System.DBNull.Value;
            else
                base.SPUpdate.Parameters.Add    ("@FechaOrdenCompra", DbType.DateTime).Value = cuentaPorCobrar.FechaOrdenCompra;
            if (cuentaPorCobrar.FechaRemision.Year < 1970)
                base.SPUpdate.Parameters.Add    ("@FechaRemision", DbType.DateTime).Value = System.DBNull.Value;
            else
                base.SPUpdate.Parameters.Add    ("@FechaRemision", DbType.DateTime).Value = cuentaPorCobrar.FechaRemision;
            if (cuentaPorCobrar.FechaEntrega.Year < 1970)
                base.SPUpdate.Parameters.Add    ("@FechaEntrega", DbType.DateTime).Value = System.DBNull.Value;
            else
                base.SPUpdate.Parameters.Add    ("@FechaEntrega", DbType.DateTime).Value = cuentaPorCobrar.FechaEntrega;
            
            // base.Update saves the header and lines, and the object it returns is used for the
            // child rows that follow.
            CuentaPorCobrarInfo CXC = base.Update(cuentaPorCobrar);

            // Each header tax summary is written with a separate call keyed by receivable
            // identity, FechaSys and tax id.
            foreach (ImpuestoResumenInfo IRes in CXC.Impuestos)
            {
                StoredProcedure spUpdIRes = new StoredProcedure("Credit", "CuentasPorCobrarImpuestosTitUPD", this.Connection, this.Transaction);
                spUpdIRes.Parameters.Add("@IdCuentaPorCobrarTit", DbType.String).Value = CXC.Identity;
                spUpdIRes.Parameters.Add("@FechaSys", DbType.DateTime).Value = CXC.FechaSys;
                spUpdIRes.Parameters.Add("@IdImpuesto", DbType.Int32).Value = IRes.Impuesto.Identity;
                spUpdIRes.Parameters.Add("@TipoAplicacion", DbType.String).Value = IRes.TipoAplicacion;
                spUpdIRes.Parameters.Add("@Importe", DbType.Decimal).Value = IRes.Importe;
                spUpdIRes.Execute();
            }

            // Related vouchers are saved from the caller's object. The returned object's list is
            // then cleared and reloaded, so it reflects what the database holds, including UUIDs.
            this.SaveComprobantesRelacionados(CXC.Identity, cuentaPorCobrar.ComprobantesRelacionados);
            CXC.ComprobantesRelacionados.Clear();
            this.LoadComprobantesRelacionados(CXC);

            return CXC;
        }
        public override CuentaPorCobrarDetail CreateDetail()
        {
            return new CuentaPorCobrarDetail();
        }
        /// <summary>
        /// Saves one line and then its taxes. The line id is an input/output parameter, and the
        /// value the procedure leaves in it after execution is the id used for the tax rows. The
        /// document date is sent with every row because the line and tax tables are keyed by
        /// document identity together with FechaSys.
        /// </summary>
        protected override void UpdateDetail(CuentaPorCobrarInfo document, CuentaPorCobrarDetail docDetail)
        {
            StoredProcedure spUPD = new StoredProcedure("Credit", "CuentasPorCobrarDetUPD", this.Connection, this.Transaction);
            spUPD.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
            spUPD.Parameters.Add("@IdDocumento", DbType.String).Value = document.Identity;
            spUPD.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            spUPD.Parameters.Add("@IdConcepto", DbType.Int32).Value = docDetail.IdConcepto;
            spUPD.Parameters.Add("@CodigoConcepto", DbType.String).Value = docDetail.CodigoConcepto;
            spUPD.Parameters.Add("@DescripcionConcepto", DbType.String).Value = docDetail.DescripcionConcepto;
            spUPD.Parameters.Add("@ClaveProductoServicio", DbType.String).Value = docDetail.ClaveProductoServicio;
            spUPD.Parameters.Add("@IdClasificacion", DbType.Int32).Value = docDetail.IdClasificacion;
            spUPD.Parameters.Add("@IdCuenta", DbType.Int32).Value = docDetail.IdCuenta;
            spUPD.Parameters.Add("@IdReferenciaOrigen", DbType.Int32).Value = docDetail.IdReferenciaOrigen;
            spUPD.Parameters.Add("@Cantidad", DbType.Decimal).Value = docDetail.Cantidad;
            spUPD.Parameters.Add("@IdUnidadMedida", DbType.Int32).Value = docDetail.IdUnidadMedida;
            spUPD.Parameters.Add("@PrecioUnitario", DbType.Decimal).Value = docDetail.PrecioUnitario;
            spUPD.Parameters.Add("@IdFlujo", DbType.Int32).Value = docDetail.IdFlujo;
            spUPD.Parameters.Add("@PorcDescuento1", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento1;
            spUPD.Parameters.Add("@PorcDescuento2", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento2;
            spUPD.Parameters.Add("@PorcDescuento3", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento3;
            spUPD.Parameters.Add("@PorcDescuento4", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento4;
            spUPD.Parameters.Add("@PorcDescuento5", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento5;
            spUPD.Parameters.Add("@MontoDesc1", DbType.Decimal).Value = docDetail.Descuentos.Descuento1;
            spUPD.Parameters.Add("@MontoDesc2", DbType.Decimal).Value = docDetail.Descuentos.Descuento2;
            spUPD.Parameters.Add("@MontoDesc3", DbType.Decimal).Value = docDetail.Descuentos.Descuento3;
            spUPD.Parameters.Add("@MontoDesc4", DbType.Decimal).Value = docDetail.Descuentos.Descuento4;
            spUPD.Parameters.Add("@MontoDesc5", DbType.Decimal).Value = docDetail.Descuentos.Descuento5;
            spUPD.Parameters.Add("@GTIN", DbType.String).Value = docDetail.GTIN;

            // The parameter reference is taken before Execute so the output id can be read back
            // after the call.
            IDbDataParameter idParam = spUPD.Parameters["@ID"];
            spUPD.Execute();
            int IdDetalle = (int)idParam.Value;

            // Each tax of the line is written separately under the line id obtained above.
            foreach (ImpuestoDetailInfo ImpuestoDetalle in docDetail.Impuestos)
            {
                StoredProcedure spImpDetUPD = new StoredProcedure("Credit", "CuentasPorCobrarImpuestosDetUPD", this.Connection, this.Transaction);
                spImpDetUPD.Parameters.Add("@IdCuentaPorCobrarDet", DbType.Int32).Value = IdDetalle;
                spImpDetUPD.Parameters.Add("@IdCuentaPorCobrarTit", DbType.String).Value = document.Identity;
                spImpDetUPD.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
                spImpDetUPD.Parameters.Add("@IdImpuesto", DbType.Int32).Value = ImpuestoDetalle.Impuesto.Identity;
                spImpDetUPD.Parameters.Add("@TipoAplicacion", DbType.String).Value = ImpuestoDetalle.TipoAplicacion;
                spImpDetUPD.Parameters.Add("@Base", DbType.Decimal).Value = ImpuestoDetalle.Base;
                spImpDetUPD.Parameters.Add("@TipoFactor", DbType.String).Value = ImpuestoDetalle.TipoFactor;
                spImpDetUPD.Parameters.Add("@TasaOCuota", DbType.Decimal).Value = ImpuestoDetalle.TasaOCuota;
                spImpDetUPD.Parameters.Add("@Importe", DbType.Decimal).Value = ImpuestoDetalle.Importe;
                spImpDetUPD.Parameters.Add("@Clasificacion", DbType.String).Value = ImpuestoDetalle.Clasificacion;
                spImpDetUPD.Execute();
            }

        }
        /// <summary>
        /// After the base mapping, copies the five discount percentages and five discount amounts
        /// from the detail table onto each line. It then resolves the unit of measure from the
        /// cache for lines with a positive unit id.
        /// </summary>
        protected override void MapDetails(CuentaPorCobrarInfo document, DataTable details)
        {
            base.MapDetails(document, details);

            foreach (CuentaPorCobrarDetail detail in document.Details)
            {
                // Single() requires exactly one row per line ID. A missing or duplicated ID in the
                // detail table throws InvalidOperationException.
                var Descuentos = (from d in details.AsEnumerable()
                                  where ((int)d["ID"] == detail.ID)
                                  select new
                                  {
                                      //PorcentajeDescuento
                                      PorcentajeDescuento1 = (decimal)d["PorcDescuento1"],
                                      PorcentajeDescuento2 = (decimal)d["PorcDescuento2"],
                                      PorcentajeDescuento3 = (decimal)d["PorcDescuento3"],
                                      PorcentajeDescuento4 = (decimal)d["PorcDescuento4"],
                                      PorcentajeDescuento5 = (decimal)d["PorcDescuento5"],
                                      //Descuentos # Cantidad de Dinero
                                      Descuento1 = (decimal)d["MontoDesc1"],
                                      Descuento2 = (decimal)d["MontoDesc2"],
                                      Descuento3 = (decimal)d["MontoDesc3"],
                                      Descuento4 = (decimal)d["MontoDesc4"],
                                      Descuento5 = (decimal)d["MontoDesc5"],
                                  }).Single();
                detail.Descuentos.PorcentajeDescuento1 = Descuentos.PorcentajeDescuento1;
                detail.Descuentos.PorcentajeDescuento2 = Descuentos.PorcentajeDescuento2;
                detail.Descuentos.PorcentajeDescuento3 = Descuentos.PorcentajeDescuento3;
                detail.Descuentos.PorcentajeDescuento4 = Descuentos.PorcentajeDescuento4;
                detail.Descuentos.PorcentajeDescuento5 = Descuentos.PorcentajeDescuento5;

                detail.Descuentos.Descuento1 = Descuentos.Descuento1;
                detail.Descuentos.Descuento2 = Descuentos.Descuento2;
                detail.Descuentos.Descuento3 = Descuentos.Descuento3;
                detail.Descuentos.Descuento4 = Descuentos.Descuento4;
                detail.Descuentos.Descuento5 = Descuentos.Descuento5;
            }
			
			UnidadMedidaService umServ = new UnidadMedidaService(SessionID, Connection, Transaction);
            foreach (CuentaPorCobrarDetail Detalle in document.Details)
            {
                if (Detalle.IdUnidadMedida > 0)
                {
                    Detalle.UnidadMedida = umServ.GetDetailFromCache(Detalle.IdUnidadMedida);
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs the receivable's own work before the base activity handling. "INVOICE" invoices the
        /// document. "APPLY" charges the statement on a movement date. That date defaults to the
        /// date part of the affect date, and the caller can override it with a "STEP_ARGS" entry
        /// holding either a JObject with FechaMovimiento or a DateTime.
        /// </summary>
        protected override void ApplyActivity(CuentaPorCobrarInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            /// Enviar a Facturar
            if (activity.Tag == "INVOICE")
                Facturar(document);

            /// Aplicar Activiad
            if (activity.Tag == "APPLY")
            {
                DateTime fecha = document.FechaAfectacion.DateTime.Date;
                // When options are present and non-empty, they must contain "STEP_ARGS". Otherwise
                // the dictionary indexer throws KeyNotFoundException.
                if (options != null && options.Count > 0)
                {
                    var arg = options["STEP_ARGS"];
                    if (arg is JObject)
                    {
                        JObject _obj = ((JObject)options["STEP_ARGS"]);
                        // The JSON value is truncated to midnight. For example, a FechaMovimiento
                        // with a 15:30 time is charged at 00:00 of the same day.
                        fecha = ((DateTime)_obj["FechaMovimiento"]);
                        fecha = fecha.Date;
                    }
                    else if (arg is DateTime)
                    {
                        // A DateTime argument is used as given, so its time part is kept, unlike
                        // the JObject path.
                        fecha = (DateTime)arg;
                    }
                    else
                    {
                        // Any other argument type stops the activity before the statement is
                        // touched.
                        throw new Exception("Objeto no soportado");
                    }
                }
                this.CargoEstadoCuenta(document, fecha);
            }

            base.ApplyActivity(document, docType, activity, options);
        }
        protected override void CancelActivity(CuentaPorCobrarInfo document, DocumentTypeInfo docType, Activity activity)
        {
            // The base cancellation runs first, and the receivable's own reversals follow. This is
            // the reverse of ApplyActivity, which runs its own work before the base.
            base.CancelActivity(document, docType, activity);
            if (activity.Tag == "APPLY")
            {
                this.CancelarAplicado(document);
            }
            /// Cancelando el comprobante fiscal
            if (activity.Tag == "INVOICE")
            {
                this.FacturaCancelar(document);
            }
        }
        protected override void ApplyStep(CuentaPorCobrarInfo Documento, DocumentTypeInfo docType, int idWokflowStep, string stepTag, Dictionary<string, object> arguments)
        {
            base.ApplyStep(Documento, docType, idWokflowStep, stepTag, arguments);
        }
        protected override void ApplyingPreviousStep(CuentaPorCobrarInfo info, DocumentTypeInfo docType, int idWorkflowStep, string stepTag)
        {
            base.ApplyingPreviousStep(info, docType, idWorkflowStep, stepTag);
        }
        /// <summary>
        /// Reverses an applied receivable and dates the statement reversal today. When the
        /// receivable has a linked collection and payment condition "E", that collection is undone
        /// first: its credit to receivables, its payment voucher and its activation. Any rounding
        /// collection must then be reversible, otherwise a BusinessException asks for the payments
        /// to be cancelled first. The statement reversal at the end itself requires Total to equal
        /// Saldo.
        /// </summary>
        public void CancelarAplicado(CuentaPorCobrarInfo document)
        {
            CobranzaService cobServ = new CobranzaService(SessionID, Connection, Transaction);
            if (document.IdCobranzaTit.Trim() != "" && document.CondicionesPago == "E")
            {
                CobranzaInfo Cobranza = cobServ.GetDetail(document.IdCobranzaTit);

                /// UNDO ABONAR
                cobServ.CancelarAbonarCuentasPorCobrar(Cobranza);

                /// UNDO PAGO
                cobServ.CancelarComprobantePago(Cobranza);

                /// DESACTIVAR EL COBRO
                cobServ.Deactivate(Cobranza.Identity);

                // The document is reloaded because the undo steps change the stored balance, and
                // the in-memory copy is stale.
                document = GetDetail(document.Identity);

                if (!CancelarCobranzaRedondeo(document))
                    throw new BusinessException("El documento de Cuenta por Cobrar ya tiene cobros realizados. Cancele los cobros correspondientes para poder cancelar la cuenta por cobrar " + document.Identity);

                // CancelarCobranzaRedondeo reloads only into its own parameter, so the caller
                // reloads again to see the balance after the rounding collection is reversed.
                document = GetDetail(document.Identity);
            }
            else
            {
                // Without a linked cash collection, only a rounding collection can account for a
                // paid amount. Any other payment makes the check fail.
                if (!CancelarCobranzaRedondeo(document))
                    throw new BusinessException("El documento de Cuenta por Cobrar ya tiene cobros realizados. Cancele los cobros correspondientes para poder cancelar la cuenta por cobrar " + document.Identity);
                else
                {
                    /// Actualizar el copia
                    document = GetDetail(document.Identity);
                }
            }

            this.CancelarCargoEstadoCuenta(document);
        }

        /// <summary>
        /// Does the same reversal as the other overload but dates the negative statement movement
        /// with the given cancellation date instead of today.
        /// </summary>
        public void CancelarAplicado(CuentaPorCobrarInfo document, DateTime fechaCancelacion)
        {
            CobranzaService cobServ = new CobranzaService(SessionID, Connection, Transaction);
            if (document.IdCobranzaTit.Trim() != "" && document.CondicionesPago == "E")
            {
                CobranzaInfo Cobranza = cobServ.GetDetail(document.IdCobranzaTit);

                /// UNDO ABONAR
                cobServ.CancelarAbonarCuentasPorCobrar(Cobranza);

                /// UNDO PAGO
                cobServ.CancelarComprobantePago(Cobranza);

                /// DESACTIVAR EL COBRO
                cobServ.Deactivate(Cobranza.Identity);

                document = GetDetail(document.Identity);

                if (!CancelarCobranzaRedondeo(document))
                    throw new BusinessException("El documento de Cuenta por Cobrar ya tiene cobros realizados. Cancele los cobros correspondientes para poder cancelar la cuenta por cobrar " + document.Identity);

                document = GetDetail(document.Identity);
            }
            else
            {
                if (!CancelarCobranzaRedondeo(document))
                    throw new BusinessException("El documento de Cuenta por Cobrar ya tiene cobros realizados. Cancele los cobros correspondientes para poder cancelar la cuenta por cobrar " + document.Identity);
                else
                {
                    /// Actualizar el copia
                    document = GetDetail(document.Identity);
                }
            }

            this.CancelarCargoEstadoCuenta(document, fechaCancelacion);
        }

        /// <summary>
        /// Returns true when the receivable can be treated as unpaid. A receivable with Total equal
        /// to Saldo needs no action. Otherwise the first rounding collection found for the
        /// receivable is taken, and it is reversed only if its total exactly matches the paid
        /// difference. For example, Total 100.03 and Saldo 100.00 with a rounding collection of
        /// 0.03 is reversed and returns true. After an extra payment of 50 the difference is 50.03,
        /// so the method returns false.
        /// </summary>
        public bool CancelarCobranzaRedondeo(CuentaPorCobrarInfo document)
        {
            try
            {
                CobranzaService cobServ = new CobranzaService(SessionID, Connection, Transaction);

                // With nothing paid there is nothing to reverse, so the method succeeds without
                // querying collections.
                if (document.Total != document.Saldo)
                {
                    /// Se busca la cobranza por redondeo
                    DataTable cobranzas = cobServ.GetCobranzaRedondeo(document.Identity, document.IdSucursal);

                    if (cobranzas.Rows.Count > 0)
                    {
                        CobranzaInfo aux = cobServ.GetDetail(cobranzas.Rows[0]["IdCobranzaTit"].ToString());
                        /// Se encontro la cobranza por redondeo y se cancela
                        if (Math.Abs(document.Total - document.Saldo) == aux.Total)
                        {
                            cobServ.CancelarAbonarCuentasPorCobrar(aux);
                            cobServ.CancelarComprobantePago(aux);
                            cobServ.Deactivate(aux.Identity);
                            // This reassigns only the local parameter and is invisible to the
                            // caller, which is why CancelarAplicado reloads after calling.
                            document = GetDetail(document.Identity);

                            return true;
                        }
                        /// No se encontro la cobranza por redondeo y por lo tanto no se puede cancelar la CXC
                        else
                            return false;
                    }
                    /// Se hicieron cobros y no se pago correctamente 
                    else
                        return false;
                }
                else
                    return true;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cancelar la cobranza por redondeo", ex);
            }
        }
        /// <summary>
        /// Detaches a receivable from its invoice. Nothing happens when the invoice id is null or
        /// blank. The invoice must contain exactly this one receivable, otherwise a
        /// BusinessException is thrown. A voucher that is not yet cancelled and has a UUID is
        /// cancelled only when it may be cancelled without the receiver's acceptance, otherwise the
        /// method throws. The receivable's voucher id is then cleared while its invoice id is kept.
        /// </summary>
        public void FacturaCancelar(CuentaPorCobrarInfo CxC)
        {
            if ((CxC.IdFactura?.Trim() ?? string.Empty) != string.Empty)
            {
                Miratix.Business.Contabilidad.ComprobanteFiscalService csrv = new Miratix.Business.Contabilidad.ComprobanteFiscalService(this.SessionID, this.Connection, this.Transaction);
                FacturaService fserv = new FacturaService(this.SessionID, this.Connection, this.Transaction);
                FacturaInfo Factura = fserv.GetDetail(CxC.IdFactura);
                if (Factura.Details.Count == 1)
                {
                    if (Factura.Details[0].IdCuentaPorCobrarTit == CxC.Identity)
                    {
                        if (CxC.IdComprobanteTit.Trim() != string.Empty)
                        {
                            ComprobanteFiscalInfo cf = csrv.GetDetail(CxC.IdComprobanteTit);
                            // An unstamped or already cancelled voucher is skipped, and the link
                            // is still cleared below.
                            if (!cf.Cancelado && (cf?.TimbreFiscal?.UUID?.Trim() != ""))
                            {
                                bool esCancelableSinAceptacion = false;
                                string rfcPrueba = Miratix.Kernel.Server.Configuration.GetValue("Configuracion/Contabilidad/Certificado", "RfcPrueba");
                                // Cancelling without acceptance is allowed when the issuer RFC
                                // equals the configured test RFC. Otherwise the fiscal voucher
                                // service decides, and that call is short-circuited in the test
                                // case.
                                esCancelableSinAceptacion = (cf.Emisor.RFC == rfcPrueba) || (csrv.EsCancelableSinAceptacion(cf.Identity, true, null, null));

                                if (!esCancelableSinAceptacion)
                                {
                                    throw new BusinessException("El comprobante requiere autorización de cancelación");
                                }
                                else
                                    csrv.Cancelar(CxC.IdComprobanteTit, true);
                            }
                        }
                        // This runs whether or not a voucher was cancelled, so a receivable with
                        // an unstamped voucher simply loses the voucher link.
                        StoredProcedure spUPD = new StoredProcedure("Credit", "CuentasPorCobrarComprobanteSet", this.Connection, this.Transaction);
                        spUPD.Parameters.Add("@IdCuentaPorCobrarTit", DbType.String).Value = CxC.Identity;
                        spUPD.Parameters.Add("@IdComprobante", DbType.String).Value = "";
                        spUPD.Parameters.Add("@IdFactura", DbType.String).Value = Factura.Identity;
                        spUPD.Execute();
                    }
                    else
                        throw new BusinessException("La cuenta por cobrar no coincide con la factura que pretende cancelar");
                }
                else
                    throw new BusinessException("No es posible cancelar la Factura porque involucra mas de una Cuenta por Cobrar. Intente hacerlo desde el Generador de Facturas");
            }
        }

        /// <summary>
        /// Entry point that takes workflow options. It only acts on receivables with condition "E"
        /// and needs "STEP_ARGS" to be a JObject. That object's "formasPago" entry holds the form
        /// of payment as a JSON string, which is deserialized and passed to the main overload. Any
        /// other condition returns an empty, unsaved collection. A missing key throws from the
        /// dictionary indexer.
        /// </summary>
        public CobranzaInfo GenerarAutoCobranza(CuentaPorCobrarInfo CxCInfo, Dictionary<string, object> options)
        {
            CobranzaInfo Cobranza = new CobranzaInfo();
            if (CxCInfo.CondicionesPago == "E")
            {
                JObject args = (JObject)options["STEP_ARGS"];
                if (args != null)
                {
                    CobranzaFormaPagoDetail FormaPago = JsonConvert.DeserializeObject<CobranzaFormaPagoDetail>(args["formasPago"].ToString());
                    Cobranza = GenerarAutoCobranza(CxCInfo, FormaPago);
                }
            }
            return Cobranza;
        }

        public CobranzaInfo GenerarAutoCobranza(CuentaPorCobrarInfo CxCInfo, CobranzaFormaPagoDetail Cobro)
        {
            // The collection is dated with the receivable's own affect date.
            return GenerarAutoCobranza(CxCInfo, Cobro, CxCInfo.FechaAfectacion);
        }

        /// <summary>
        /// Creates, activates and applies a collection for the receivable balance, but only for
        /// condition "E". The amount is the balance adjusted by a fixed per-unit deduction for one
        /// specific debtor, or by the debtor's loan profiles for everyone else. The collection then
        /// advances to "APPLY" with the form of payment, and its id is stored on the receivable.
        /// Other conditions return an empty collection.
        /// </summary>
        public CobranzaInfo GenerarAutoCobranza(CuentaPorCobrarInfo CxCInfo, CobranzaFormaPagoDetail Cobro, DateTimeOffset fechaAfectacion)
        {
            CobranzaService cobServ = new CobranzaService(SessionID, Connection, Transaction);
            CobranzaInfo Cobranza = new CobranzaInfo();
            if (CxCInfo.CondicionesPago == "E")
            {
                // At least one payment-form entry is required before anything is written.
                if (Cobro.FormaPagoDetail.Count == 0)
                    throw new BusinessException("La cuenta por cobrar no tiene establecido el detalle de pago");
                Cobranza.FechaAfectacion = fechaAfectacion;
                Cobranza.CondicionesPago = CxCInfo.CondicionesPago;
                Cobranza.IdCaja = Cobro.IdCaja;
                Cobranza.IdCobroTipo = 1; /// El Monto a Cobrar se obtiene de la Suma del Detalle
                Cobranza.IdSucursal = CxCInfo.IdSucursal;
                Cobranza.IdCuentaPorCobrarTit = CxCInfo.Identity;
                Cobranza.FechaCuentaPorCobrar = CxCInfo.FechaSys;
                Cobranza.Observaciones = CxCInfo.Observaciones;
                Cobranza.ReferenciaAlf = CxCInfo.Identity;
                CobranzaDetail Deta = new CobranzaDetail();
                Deta.CondicionesPago = CxCInfo.CondicionesPago;
                Deta.IdCuentaPorCobrarTit = CxCInfo.Identity;
                Deta.FechaCuentaPorCobrar = CxCInfo.FechaSys;

                /// Cliente con comision fija por articulo
                if (CxCInfo.IdDeudor == 274636)
                {
                    SucursalService suServ = new SucursalService(SessionID, Connection, Transaction);
                    EmpresaService emServ = new EmpresaService(SessionID, Connection, Transaction);

                    SucursalInfo sucursalInfo = new SucursalInfo();
                    EmpresaInfo empresaInfo = new EmpresaInfo();

                    suServ.GetDetail(CxCInfo.IdSucursal, sucursalInfo, false);
                    emServ.GetDetail(sucursalInfo.IdCompany, empresaInfo, false);

                    // The amount is the balance minus 15 per unit of quantity, leaving out lines
                    // whose concept is the company's rounding item. For example, a balance of 1000
                    // with line quantities 3 and 2 plus a rounding line gives 1000 - 15 × 5 = 925.
                    Deta.Importe = CxCInfo.Saldo - (new Decimal(15) * CxCInfo.Details.Where(item => item.IdConcepto != empresaInfo.IdConceptoItemRedondeoComprobante).Sum(item => item.Cantidad));
                }
                else /// Normal!
                {
                    ImporteCalculado importePerfil = new ImporteCalculado();
                    importePerfil = CalculaImportePerfil(CxCInfo);

                    // A negative profile amount reduces the collection. For example, a balance of
                    // 1000 with -200 collects 800.
                    Deta.Importe = CxCInfo.Saldo + importePerfil.importeCalculado;

                    // When the profiles produce an amount, the debtor's or group's loan debt is
                    // adjusted and the adjustment is recorded against this receivable with its
                    // balance as the charge.
                    if (importePerfil.importeCalculado != 0)
                    {
                        DeudorService deudorServ = new DeudorService(SessionID, Connection, Transaction);
                        deudorServ.AfectaAdeudoPrestamo(importePerfil);

                        this.PrestamosAfectacionesSet(CxCInfo.Identity, CxCInfo.Saldo, importePerfil);
                    }
                }

                Deta.SetAdded();
                Cobranza.Details.Add(Deta);

                // Update gives the collection its identity, and Activate and NextStep need it.
                Cobranza = cobServ.Update(Cobranza);
                cobServ.Activate(Cobranza.Identity);

                JObject obj = new JObject();
                // The form of payment is serialized into a JSON string under "formasPago". This is
                // the same shape that the options overload reads back with ToString and
                // DeserializeObject.
                obj.Add("formasPago", JsonConvert.SerializeObject(Cobro));
                Dictionary<string, object> opt = new Dictionary<string, object>();
                opt.Add("STEP_ARGS", obj);
                cobServ.NextStep(Cobranza.Identity, "APPLY", opt);
                // Storing the collection id on the receivable is what lets CancelarAplicado find
                // and undo this collection later.
                this.MarcarCobranza(CxCInfo.Identity, CxCInfo.FechaSys, Cobranza.Identity, Cobranza.FechaSys);
            }
            return Cobranza;
        }

        /// <summary>
        /// Works out the loan adjustment for an automatic collection. The debtor's own profiles
        /// apply when it has at least one profile and a positive loan debt. Otherwise the debtor
        /// group's profiles apply under the same conditions. With neither, the result is 0 and no
        /// id is set. A negative result never exceeds the debt in size: with a debt of 200, -350
        /// becomes -200 and -150 stays. Positive results are not capped.
        /// </summary>
        public ImporteCalculado CalculaImportePerfil(CuentaPorCobrarInfo CxCInfo)
        {
            var deudorServ = new DeudorService(this.SessionID, this.Connection, this.Transaction);
            var deudorInfo = new DeudorInfo();
            deudorServ.GetDetail(CxCInfo.IdDeudor, deudorInfo, false);
            ImporteCalculado Object = new ImporteCalculado();

            decimal valorCalculado = default(decimal);
            decimal AdeudoPrestamo = default(decimal);

            if (deudorInfo.PerfilesAutoCobro.Count > 0 && deudorInfo.AdeudoPrestamo > 0)
            {
                /// Valores del Deudor Normal
                AdeudoPrestamo = deudorInfo.AdeudoPrestamo;
                valorCalculado = CalculaImportePerfil(deudorInfo.PerfilesAutoCobro, CxCInfo);
                // Only the owner whose profiles were used is identified, so later recording and
                // debt updates go to the debtor or to the group, never to both.
                Object.idDeudor = deudorInfo.Identity;
            }
            else if (deudorInfo.IdGrupoDeudor != 0)
            {
                if (deudorInfo.GrupoDeudor.PerfilesAutoCobro.Count > 0 && deudorInfo.GrupoDeudor.AdeudoPrestamo > 0)
                {
                    /// Valores del Grupo Deudor
                    AdeudoPrestamo = deudorInfo.GrupoDeudor.AdeudoPrestamo;
                    valorCalculado = CalculaImportePerfil(deudorInfo.GrupoDeudor.PerfilesAutoCobro, CxCInfo);
                    Object.idGrupoDeudor = deudorInfo.IdGrupoDeudor;
                }
            }

            if (AdeudoPrestamo < Math.Abs(valorCalculado) && valorCalculado < 0)
                valorCalculado = -1 * AdeudoPrestamo;

            Object.importeCalculado = valorCalculado;
            return Object;
        }

        /// <summary>
        /// Adds up the profiles' amounts. The non-short-circuit &amp; evaluates
        /// perfilesAutoCobro[0] even when Count is not 1, so the list must not be empty. Both
        /// callers ensure Count &gt; 0 first.
        /// </summary>
        private decimal CalculaImportePerfil(List<DeudorPerfilAutocobro> perfilesAutoCobro, CuentaPorCobrarInfo CxCInfo)
        {
            decimal valor = default(decimal);
            // ya que en el perfil de auto cobro se tiene especificado un codigo en especifico, cuando es .. se inserta en base
            // pero no se le relaciono con ningun codigo de articulo
            // por tal motivo cuando solo se encuentra un XML y el codigo es vacio lo Porcentaje que venga de perfilesAutoCobro
            // se comporta como cuando Porcentaje es No
            if (perfilesAutoCobro.Count == 1 & perfilesAutoCobro[0].Perfil.CodigoReferencia == "")
            {
                valor = CalculaImportePerfil(perfilesAutoCobro[0], CxCInfo);
            }
            else
            {
                foreach (var perfil in perfilesAutoCobro)
                {
                    valor = valor + CalculaImportePerfil(perfil, CxCInfo);
                }
            }
            return valor;
        }

        /// <summary>
        /// Calculates one profile's amount over the matching lines. A line matches when its code
        /// equals the profile's reference code, or every line matches when that code is empty.
        /// Afectador "S" adds and "R" subtracts, and any other value contributes nothing.
        /// </summary>
        private decimal CalculaImportePerfil(DeudorPerfilAutocobro perfil, CuentaPorCobrarInfo CxCInfo)
        {
            decimal valorCalculado = default(decimal);
            var detalle = CxCInfo.Details.FindAll(item => item.CodigoConcepto == perfil.Perfil.CodigoReferencia || perfil.Perfil.CodigoReferencia == "");

            foreach (var Concepto in detalle)
            {
                // The percentage basis per unit is the unit price, minus the line's total
                // discount, plus the line's tax amounts. For example, price 100, discount 10 and
                // tax 14.40 give 104.40. With quantity 2 and a 5% profile marked "R", that is
                // 104.40 × 2 × 5 / 100 = -10.44.
                if (perfil.Perfil.Porcentaje == true)
                {
                    var impuestosPorConcepto = default(decimal);

                    /// Obteniendo el precio Unitario
                    impuestosPorConcepto = Concepto.PrecioUnitario;

                    /// Restando el descuento
                    impuestosPorConcepto -= Concepto.Descuentos.Total;

                    /// Sumando los impuestos
                    foreach (var impuestoPorConcepto in Concepto.Impuestos)
                        impuestosPorConcepto += impuestoPorConcepto.Importe;

                    if (perfil.Perfil.Afectador == "S")
                        valorCalculado += (impuestosPorConcepto * Concepto.Cantidad * perfil.Perfil.Cantidad) / 100;
                    if (perfil.Perfil.Afectador == "R")
                        valorCalculado -= (impuestosPorConcepto * Concepto.Cantidad * perfil.Perfil.Cantidad) / 100;
                }
                else
                {
                    // A fixed profile multiplies the line quantity by the profile quantity. For
                    // example, quantity 3 with profile value 2 marked "S" adds 6.
                    if (perfil.Perfil.Afectador == "S")
                        valorCalculado += Concepto.Cantidad * perfil.Perfil.Cantidad;

                    if (perfil.Perfil.Afectador == "R")
                        valorCalculado -= Concepto.Cantidad * perfil.Perfil.Cantidad;
                }
            }
            return valorCalculado;
        }

        /// <summary>
        /// Records a partial payment of a given amount and date. Unlike the other overloads it does
        /// not check the payment condition. It also applies the payment before activating, whereas
        /// the full-balance overload activates and then advances to "APPLY". The collection id is
        /// then stored on the receivable.
        /// </summary>
        public CobranzaInfo GenerarAutoCobranza(CuentaPorCobrarInfo CxCInfo, CobranzaFormaPagoDetail Cobro, decimal Abono, DateTimeOffset FechaAbono)
        {
            CobranzaService cobServ = new CobranzaService(SessionID, Connection, Transaction);
            CobranzaInfo Cobranza = new CobranzaInfo();
            if (Cobro.FormaPagoDetail.Count == 0)
                throw new BusinessException("La cuenta por cobrar no tiene establecido el detalle de pago");
            Cobranza.CondicionesPago = CxCInfo.CondicionesPago;
            Cobranza.IdCaja = Cobro.IdCaja;
            Cobranza.IdCobroTipo = 1; /// El Monto a Cobrar se obtiene de la Suma del Detalle
            Cobranza.IdSucursal = CxCInfo.IdSucursal;
            Cobranza.FechaAfectacion = FechaAbono;
            Cobranza.IdCuentaPorCobrarTit = CxCInfo.Identity;
            Cobranza.FechaCuentaPorCobrar = CxCInfo.FechaSys;
            Cobranza.Observaciones = CxCInfo.Observaciones;
            Cobranza.ReferenciaAlf = CxCInfo.Identity;

            CobranzaDetail Deta = new CobranzaDetail();
            Deta.CondicionesPago = CxCInfo.CondicionesPago;
            Deta.IdCuentaPorCobrarTit = CxCInfo.Identity;
            Deta.FechaCuentaPorCobrar = CxCInfo.FechaSys;

            Deta.Importe = Abono;
            Deta.SetAdded();
            Cobranza.Details.Add(Deta);

            Cobranza = cobServ.Update(Cobranza);
            cobServ.Aplicar(Cobranza, Cobro);
            cobServ.Activate(Cobranza.Identity);
            this.MarcarCobranza(CxCInfo.Identity, CxCInfo.FechaSys, Cobranza.Identity, Cobranza.FechaSys);
            return Cobranza;
        }

        /// <summary>
        /// Stores the link between a receivable and its collection. This is the IdCobranzaTit that
        /// CancelarAplicado later reads.
        /// </summary>
        private void MarcarCobranza(string IdCuentaPorCobrarTit, DateTime FechaCXC, string IdCobranzaTit, DateTime FechaCobranza)
        {
            StoredProcedure fs = new StoredProcedure("Credit", "CuentasPorCobrarCobranzaSet", this.Connection, this.Transaction);
            fs.Parameters.Add("@IdCuentaPorCobrarTit", DbType.String).Value = IdCuentaPorCobrarTit;
            fs.Parameters.Add("@FechaCuentaPorCobrar", DbType.DateTime).Value = FechaCXC;
            fs.Parameters.Add("@IdCobranzaTit", DbType.String).Value = IdCobranzaTit;
            fs.Parameters.Add("@FechaCobranza", DbType.DateTime).Value = FechaCobranza;
            fs.Execute();
        }

        /// <summary>
        /// Metodo utilizado para recibir las notificaciones y ejecutar los metodos en Credito
        /// </summary>
        public void HandledReceiver(string reference)
        {

            try
            {
                // The notification is JSON with "activity" and "documento". A missing key raises a
                // NullReferenceException, which is wrapped in a BusinessException.
                JObject Json = JObject.Parse(reference);
                string Activity = Json["activity"].ToString();
                string Documento = Json["documento"].ToString();
                // Only voucher-cancelled notifications are handled, and any other activity is
                // ignored.
                if (Activity == "COMPROBANTE_CANCELADO")
                {
                    CuentaPorCobrarInfo CXC = this.GetDetail(Documento);
                    // Only receivables whose status is greater than CANCELADO are reversed. The
                    // reversal detaches the invoice when one is linked, undoes the application and
                    // then deactivates the receivable.
                    if (CXC.Status > DocumentStatus.CANCELADO)
                    {
                        if (CXC.IdFactura != string.Empty)
                        {
                            this.FacturaCancelar(CXC);
                        }
                        this.CancelarAplicado(CXC);
                        base.Deactivate(CXC.Identity);
                    }
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al procesar la notificación", ex);
            }
        }
    }
    // ImporteCalculado (resultado del cálculo por perfil) está en ImporteCalculado.cs
}
