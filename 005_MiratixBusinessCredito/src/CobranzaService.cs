/*
 * Records collections against accounts receivable. It loads pending receivables for selection and
 * saves a collection whose lines carry taxes in proportion to the share of each receivable being
 * paid. On the APPLY activity it posts the payments to the receivables' account statements, stores
 * the payment methods, may issue a fiscal payment receipt, advances a linked deposit and creates
 * an automatic rounding collection; cancelling that activity reverses these steps. Almost every
 * helper builds a sibling service from this instance's SessionID, Connection and Transaction, so
 * that work runs on the same connection and transaction. Workflow steps also trigger accounting
 * entries per document and step, and the payment receipt can be regenerated or replaced from the
 * stored collection.
 */
using Miratix.Business.Contabilidad;
using Miratix.Business.Contabilidad.ComprobanteFiscal;
using RetencionInfo = Miratix.Business.Contabilidad.ComprobanteFiscal.RetencionInfo;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Security;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Servicio de Cobranza
    /// </summary>
    public class CobranzaService : DocumentService<CobranzaInfo, CobranzaDetail>
    {
        /// <summary>
        /// Obtiene las cuentas por cobrar pendientes de cobro por fechas en base al Grupo del Deudor
        /// </summary>
        /// <param name="IdGrupoDeudor"></param>
        /// <returns></returns>
        public DataTable LoadCxCbyIdGrupoDeudor(DateTime FechaIni, DateTime FechaFin, int IdGrupoDeudor, string FechaFiltro)
        {
            // Calls the Credit.fxCobranzaPendientesByGrupoDeudor table function with the date
            // range, the debtor group and FechaFiltro, which is passed as given. The empty table
            // created here is always replaced by the function result or, on failure, never
            // returned.
            DataTable table = new DataTable();
            try
            {
                FunctionSQL function = new FunctionSQL("Credit", "fxCobranzaPendientesByGrupoDeudor", Connection);
                function.Parameters.Add("@FechaIni", DbType.DateTime).Value = FechaIni;
                function.Parameters.Add("@FechaFin", DbType.DateTime).Value = FechaFin;
                function.Parameters.Add("@IdGrupoDeudor", DbType.Int32).Value = IdGrupoDeudor;
                function.Parameters.Add("@FechaFiltro", DbType.String).Value = FechaFiltro;
                table = function.GetTable();
            }
            catch (Exception ex)
            {
                // Any provider or mapping failure surfaces as a BusinessException, with the
                // original error kept as InnerException.
                throw new BusinessException("Problemas al cargar las CxC", ex);
            }
            return table;
        }
        /// <summary>
        /// Obtiene las cuentas por cobrar pendientes de cobro por fechas en base al Deudor.
        /// </summary>
        /// <param name="IdDeudor"></param>
        /// <returns></returns>
        public DataTable LoadCxCbyIdDeudor(DateTime FechaIni, DateTime FechaFin, int IdDeudor, string FechaFiltro)
        {
            // Same query shape as the group variant, but filtered by a single debtor through
            // fxCobranzaPendientesByDeudor.
            DataTable table = new DataTable();
            try
            {
                FunctionSQL function = new FunctionSQL("Credit", "fxCobranzaPendientesByDeudor", Connection);
                function.Parameters.Add("@FechaIni", DbType.DateTime).Value = FechaIni;
                function.Parameters.Add("@FechaFin", DbType.DateTime).Value = FechaFin;
                function.Parameters.Add("@IdDeudor", DbType.Int32).Value = IdDeudor;
                function.Parameters.Add("@FechaFiltro", DbType.String).Value = FechaFiltro;
                table = function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Problemas al cargar las CxC", ex);
            }
            return table;
        }
        /// <summary>
        /// Obtiene las cuentas por cobrar pendientes de cobro por fecha y RFC
        /// </summary>
        /// <param name="FechaIni"></param>
        /// <param name="FechaFin"></param>
        /// <param name="RFC"></param>
        /// <returns></returns>
        public DataTable LoadCxCbyRFC(DateTime FechaIni, DateTime FechaFin, string RFC)
        {
            // Filters pending receivables by taxpayer RFC and the date range only; unlike the
            // other two loaders it takes no FechaFiltro argument.
            DataTable table = new DataTable();
            try
            {
                FunctionSQL function = new FunctionSQL("Credit", "fxCobranzaPendientesByRFC", Connection);
                function.Parameters.Add("@FechaIni", DbType.DateTime).Value = FechaIni;
                function.Parameters.Add("@FechaFin", DbType.DateTime).Value = FechaFin;
                function.Parameters.Add("@RFC", DbType.String).Value = RFC;
                table = function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Problemas al cargar las CXC", ex);
            }
            return table;
        }
        /// <summary>
        /// Actualizar las formas de pago
        /// </summary>
        /// <param name="IdCobranzaTit"></param>
        /// <param name="Cobros"></param>
        public void UpdateFormaPago(string IdCobranzaTit, CobranzaFormaPagoDetail Cobros)
        {
            try
            {
                // Every stored payment method of the collection is deleted first, so the loop
                // below rebuilds the full set from Cobros instead of merging with existing rows.
                DeleteFormasPago(IdCobranzaTit);

                foreach (FormaPagoDetail item in Cobros.FormaPagoDetail)
                {
                    // Methods with a zero or negative Monto are skipped entirely, and so are their
                    // receivable allocations; after the delete above they leave no row at all.
                    if (item.Monto > 0)
                    {
                        StoredProcedure spUpdate = new StoredProcedure("Credit", "CobranzasFormasPagoUPD", Connection, Transaction);

                        spUpdate.Parameters.Add("@IdCobranzaTit", DbType.String).Value = IdCobranzaTit;
                        spUpdate.Parameters.Add("@IdFormaPago", DbType.Int32).Value = item.IdFormaPago;
                        spUpdate.Parameters.Add("@Monto", DbType.Decimal).Value = item.Monto;
                        spUpdate.Parameters.Add("@Cambio", DbType.Decimal).Value = item.Cambio;
                        spUpdate.Parameters.Add("@Referencia", DbType.String).Value = item.Referencia;
                        spUpdate.Parameters.Add("@IdBanco", DbType.Int32).Value = item.IdBanco;
                        spUpdate.Parameters.Add("@CuentaOrdenante", DbType.String).Value = item.CuentaOrdenante;
                        spUpdate.Parameters.Add("@IdCuentaBeneficiario", DbType.Int32).Value = item.IdCuentaBeneficiario;
                        spUpdate.Parameters.Add("@CuentaBeneficiario", DbType.String).Value = item.CuentaBeneficiario;

                        spUpdate.Parameters.Add("@RfcOrdenante", DbType.String).Value = item.RfcOrdenante;
                        spUpdate.Parameters.Add("@RfcBeneficiario", DbType.String).Value = item.RfcBeneficiario;
                        spUpdate.Parameters.Add("@NumeroOperacion", DbType.String).Value = item.NumeroOperacion;
                        spUpdate.Parameters.Add("@TipoCadenaPago", DbType.String).Value = item.TipoCadenaPago;

                        spUpdate.Parameters.Add("@Fecha", DbType.DateTimeOffset).Value = item.Fecha;

                        // Passed as false for every row written here.
                        spUpdate.Parameters.Add("@UpdateHeader", DbType.Boolean).Value = false;

                        spUpdate.Execute();

                        // Each allocation of this payment method to a receivable becomes one
                        // CobranzasFormasPagoDetailINS row keyed by collection, receivable and
                        // payment method id.
                        foreach (FormaPagoCxC CXCAbonos in item.cuentasPorCobrar)
                        {
                            StoredProcedure spUpdateDetail = new StoredProcedure("Credit", "CobranzasFormasPagoDetailINS", Connection, Transaction);

                            spUpdateDetail.Parameters.Add("@IdCobranzaTit", DbType.String).Value = IdCobranzaTit;
                            spUpdateDetail.Parameters.Add("@IdCuentaPorCobrarTit", DbType.String).Value = CXCAbonos.IdCuentaPorCobrarTit;
                            spUpdateDetail.Parameters.Add("@IdFormaPago", DbType.Int32).Value = item.IdFormaPago;
                            spUpdateDetail.Parameters.Add("@Importe", DbType.Decimal).Value = CXCAbonos.Importe;

                            spUpdateDetail.Execute();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message names the collection id; the failing step, whether delete, header
                // insert or detail insert, is only visible in the InnerException.
                throw new BusinessException("Error al guardar las formas de pago de la venta " + IdCobranzaTit, ex);
            }
        }
        /// <summary>
        /// Eliminar las formas de pago
        /// </summary>
        /// <param name="IdCobranzaTit"></param>
        void DeleteFormasPago(string IdCobranzaTit)
        {
            try
            {
                // Runs inside the service's Transaction, so a failure in a later insert within
                // UpdateFormaPago can be rolled back together with this delete by whoever owns
                // that transaction.
                StoredProcedure spDelete = new StoredProcedure("Credit", "CobranzasFormasPagoDEL", Connection, Transaction);
                spDelete.Parameters.Add("@IdCobranzaTit", DbType.String).Value = IdCobranzaTit;
                spDelete.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar las formas de pago de la Cobranza " + IdCobranzaTit, ex);
            }
        }
        /// <summary>
        /// Obtiene la descripción de la forma de pago de la cobranza
        /// </summary>
        /// 
        private void LoadFormasPagoDetail(CobranzaInfo Cobranza)
        {
            // Rebuilds the payment methods of a collection from fxCobranzasPagosDetail and, for
            // each method, its receivable allocations from a second function, appending the
            // results to Cobranza.FormasPagosDetails.
            FunctionSQL function = new FunctionSQL("Credit", "fxCobranzasPagosDetail", Connection, Transaction);
            function.Parameters.Add("@IdDocumento", DbType.String).Value = Cobranza.Identity;
            DataTable dt = function.GetTable();
            foreach (DataRow row in dt.Rows)
            {
                FormaPagoDetail FormasPagoItem = new FormaPagoDetail();

                // These direct casts require non-null columns; a DBNull in any of the integer,
                // decimal or date columns raises InvalidCastException, which this method does not
                // catch.
                FormasPagoItem.IdFormaPago = (int)row["IdFormaPago"];
                FormasPagoItem.Monto = (decimal)row["Monto"];
                FormasPagoItem.Cambio = (decimal)row["Cambio"];
                FormasPagoItem.Referencia = row["Referencia"].ToString();
                FormasPagoItem.NumeroOperacion = row["NumeroOperacion"].ToString();
                FormasPagoItem.CuentaOrdenante = row["CuentaOrdenante"].ToString();
                FormasPagoItem.IdCuentaBeneficiario = (int)row["IdCuentaBeneficiario"];
                FormasPagoItem.CuentaBeneficiario = row["CuentaBeneficiario"].ToString();
                FormasPagoItem.RfcOrdenante = row["RfcOrdenante"].ToString();
                FormasPagoItem.RfcBeneficiario = row["RfcBeneficiario"].ToString();
                FormasPagoItem.IdBanco = (int)row["IdBanco"];
                FormasPagoItem.TipoCadenaPago = row["TipoCadenaPago"].ToString();
                FormasPagoItem.Fecha = (DateTimeOffset)row["Fecha"];
                FormasPagoItem.IdCobranza = Cobranza.Identity;

                // The payment method catalogue entry is taken from the FormaPagoService cache;
                // Regenerar later reads its FormaPagoBase.Code as the payment form of each payment
                // node.
                FormaPagoService FormaPagoSvc = new FormaPagoService(this.SessionID, this.Connection, this.Transaction);
                FormasPagoItem.FormaPago = FormaPagoSvc.GetDetailFromCache(FormasPagoItem.IdFormaPago);

                // Allocations are looked up by collection id plus payment method id, so two rows
                // with the same IdFormaPago in the same collection would each receive the same
                // allocation list.
                FunctionSQL functionCXC = new FunctionSQL("Credit", "fxCobranzasFormasPagoDetailCxC", Connection, Transaction);
                functionCXC.Parameters.Add("@IdCobranzaTit", DbType.String).Value = Cobranza.Identity;
                functionCXC.Parameters.Add("@IdFormaPago", DbType.Int32).Value = FormasPagoItem.IdFormaPago;
                DataTable CXCdt = functionCXC.GetTable();
                foreach (DataRow CXCrow in CXCdt.Rows)
                {
                    FormaPagoCxC CXCItem = new FormaPagoCxC();
                    CXCItem.IdCuentaPorCobrarTit = CXCrow["IdCuentaPorCobrar"].ToString();
                    CXCItem.FechaCuentaPorCobrar = (DateTime)CXCrow["FechaCuentaPorCobrar"];
                    CXCItem.Importe = (decimal)CXCrow["Importe"];

                    FormasPagoItem.cuentasPorCobrar.Add(CXCItem);
                }

                Cobranza.FormasPagosDetails.Add(FormasPagoItem);
            }
        }
        /// <summary>
        /// Obtiene el Identificador del Corte de Venta
        /// </summary>
        /// <returns></returns>
        public Guid GetCorteActual(int idCaja)
        {
            try
            {
                // Returns the open cash-register cut for the caja; ValidarCorte treats Guid.Empty
                // as no open cut.
                FunctionSQL function = new FunctionSQL("Credit", "fxCorteActual", Connection, Transaction);
                function.Parameters.Add("@IdCaja", DbType.Int32).Value = idCaja;
                // The scalar is converted through its string form, so a null result or a text that
                // is not a GUID fails here and is rethrown as the BusinessException below.
                Guid result = new Guid(function.GetScalar().ToString());
                return result;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener el corte actual de la caja.", ex);
            }
        }
        /// <summary>
        /// Genera el comprobante de pago
        /// </summary>
        /// <returns></returns>
        public ComprobantePagoInfo GenerarComprobantePagoFiscal(int IdCFDSerie, int IdEmpresa, CobranzaInfo Cobranza)
        {
            // Delegates the whole receipt build to ComprobantePagoService.Generar with false as
            // its third argument; IdEmpresa is not passed on.
            ComprobantePagoService PagoSvc = new ComprobantePagoService(SessionID, Connection, Transaction);
            return PagoSvc.Generar(IdCFDSerie, Cobranza, false);
        }
        /// <summary>
        /// REGENERA EL COMPROBANTE DE PAGO
        /// </summary>
        /// <param name="IdCFDSerie"></param>
        /// <param name="IdEmpresa"></param>
        /// <param name="Cobranza"></param>
        /// <param name="IdComprobante"></param>
        /// <returns></returns>
        public Boolean RegenerarComprobantePagoFiscal(int IdCFDSerie, int IdEmpresa, CobranzaInfo Cobranza, string IdComprobante)
        {
            // Rebuilds a type P fiscal payment receipt from a stored collection and sends it to
            // ComprobanteFiscalService.RegeneraXML under the given IdComprobante. Each payment
            // method becomes a payment node, each receivable it covers becomes a related document,
            // and taxes are prorated by the share of each receivable paid.
            CuentaPorCobrarService CXCsvc = new CuentaPorCobrarService(SessionID, Connection, Transaction);
            CuentaPorCobrarInfo CxCInfo;

            ContribuyenteService Contribuyente = new ContribuyenteService(SessionID, Connection, Transaction);
            Miratix.Business.Contabilidad.EmpresaService Empresa = new Miratix.Business.Contabilidad.EmpresaService(SessionID, Connection, Transaction);
            // Each payment method gets its own ImpuestosInfo, which collects the taxes of its
            // receivables and is added once to that payment's tax list.
            ImpuestosInfo Imp = new ImpuestosInfo();
            ContribuyenteInfo contribuyenteEmisor;
            ContribuyenteInfo contribuyenteReceptor;
            Miratix.Business.Contabilidad.EmpresaInfo EmpresaInfo;
            Miratix.Kernel.Security.SucursalInfo Sucursal = new Miratix.Kernel.Security.SucursalInfo();
            Miratix.Kernel.Security.SucursalService SucursalSvc = new Miratix.Kernel.Security.SucursalService(SessionID, Connection, Transaction);
            ComprobantePagoService CompPagoSvc = new ComprobantePagoService(SessionID, Connection, Transaction);
            ComprobanteFiscalService fiscalSvc = new ComprobanteFiscalService(SessionID, Connection, Transaction);

            ComprobantePagoInfo CFDINew = new ComprobantePagoInfo(); //COMPROBANTE
            Sucursal = SucursalSvc.GetDetailFromCache(Cobranza.IdSucursal);
            // First() throws InvalidOperationException when the collection has no payment methods,
            // so at least one must be loaded before calling this method.
            FormaPagoDetail Formamasgrande = Cobranza.FormasPagosDetails.OrderByDescending(x => x.Monto).First();
            // The receiver is taken from the detail with the highest IdContribuyente, not the
            // largest amount; First() also throws when the collection has no details.
            CobranzaDetail contribuyentemasgrande = Cobranza.Details.OrderByDescending(x => x.IdContribuyente).First();

            // FormaPago and MetodoPago of the receipt header are left empty; the actual payment
            // form is carried per payment node as FormaPagoP below.
            CFDINew.ComprobanteBase.TipoComprobante = "P";
            CFDINew.ComprobanteBase.LugarExpedicion = Sucursal.Domicilio.CodigoPostal;
            DivisaService DivisaSvc = new DivisaService(SessionID, Connection, Transaction);
            // XXX is the ISO 4217 code for transactions with no currency; the currency of each
            // payment is set separately as MonedaP.
            CFDINew.ComprobanteBase.Divisa = DivisaSvc.GetDetailFromCache("XXX");
            CFDINew.ComprobanteBase.FormaPago = "";
            CFDINew.ComprobanteBase.MetodoPago = "";

            // The issuer comes from the company passed in, through its IdContribuyente, and the
            // regime is the company's IdRegimenFiscal rendered as text.
            EmpresaInfo = Empresa.GetDetailFromCache(IdEmpresa);
            contribuyenteEmisor = Contribuyente.GetDetailFromCache(EmpresaInfo.IdContribuyente);
            CFDINew.ComprobanteBase.Emisor.RFC = contribuyenteEmisor.RFC;
            CFDINew.ComprobanteBase.Emisor.Nombre = contribuyenteEmisor.RazonSocial;
            CFDINew.ComprobanteBase.Emisor.RegimenFiscal = EmpresaInfo.IdRegimenFiscal.ToString();

            // Receiver RFC and business name come from the contributor selected above; foreign
            // residence fields stay empty.
            contribuyenteReceptor = Contribuyente.GetDetailFromCache(contribuyentemasgrande.IdContribuyente);
            CFDINew.ComprobanteBase.IdContribuyente = contribuyentemasgrande.IdContribuyente;
            CFDINew.ComprobanteBase.Receptor.RFC = contribuyenteReceptor.RFC;
            CFDINew.ComprobanteBase.Receptor.Nombre = contribuyenteReceptor.RazonSocial;

            CFDINew.ComprobanteBase.Receptor.ResidenciaFiscal = "";
            CFDINew.ComprobanteBase.Receptor.NumRegIdTrib = "";

            CFDINew.ComprobanteBase.Receptor.UsoCFDI = contribuyenteReceptor.ClaveUsoCFDI;
            CFDINew.ComprobanteBase.Receptor.UsoCFDI = "P01";

            // A single fixed concept line with quantity 1 and description Pago is added, built
            // with the header's XXX currency.
            ComprobanteFiscalDetail partida = new ComprobanteFiscalDetail(CFDINew.ComprobanteBase.Divisa);
            partida.Cantidad = 1;
            partida.ClaveSAT = "84111506";
            partida.ClaveUnidadMedida = "ACT";
            partida.Descripcion = "Pago";
            CFDINew.ComprobanteBase.Details.Add(partida);

            // One PagoInfo per payment method; a fresh ImpuestosInfo is started for each so taxes
            // never carry over between payment nodes.
            foreach (FormaPagoDetail formaspagos in Cobranza.FormasPagosDetails)
            {
                PagoInfo Parcialidad = new PagoInfo();
                Imp = new ImpuestosInfo();

                Parcialidad.FechaPago = formaspagos.Fecha.UtcDateTime;
                // The default DateTimeOffset converts to year 1, so an undated record for payment
                // method id 1 takes the current local time instead.
                if (formaspagos.IdFormaPago == 1 && Parcialidad.FechaPago.Year == 1)
                    Parcialidad.FechaPago = DateTime.Now;

                Parcialidad.FormaPagoP = formaspagos.FormaPago.FormaPagoBase.Code;

                // NumOperacion is assigned twice; the value from NumeroOperacion below is the one
                // that remains.
                Parcialidad.NumOperacion = formaspagos.Referencia;
                Parcialidad.CtaOrdenante = formaspagos.CuentaOrdenante;
                Parcialidad.CtaBeneficiario = formaspagos.CuentaBeneficiario;
                Parcialidad.RfcEmisorCtaOrd = formaspagos.RfcOrdenante;
                Parcialidad.RfcEmisorCtaBen = formaspagos.RfcBeneficiario;
                Parcialidad.NumOperacion = formaspagos.NumeroOperacion;
                Parcialidad.TipoCadPago = formaspagos.TipoCadenaPago;

                string descripcionBanco = "";
                // The bank name is looked up only for a positive IdBanco; otherwise NomBancoOrdExt
                // stays empty.
                if (formaspagos.IdBanco > 0)
                {
                    Miratix.Business.Contabilidad.BancoService servicio = new Business.Contabilidad.BancoService(SessionID, Connection, Transaction);
                    Miratix.Business.Contabilidad.BancoInfo info = servicio.GetDetailFromCache(formaspagos.IdBanco);
                    descripcionBanco = info.Nombre;
                }

                Parcialidad.NomBancoOrdExt = descripcionBanco;

                // Selling rate from MonedaP's currency to the company's (1 when they are the same or no rate is stored).
                Parcialidad.TipoCambioP = DivisaSvc.LoadTipoCambio(DivisaSvc.GetDetailFromCache(contribuyentemasgrande.ClaveMoneda).Identity, EmpresaInfo.IdDivisa, IdEmpresa).PrecioVenta;
                Parcialidad.CertPago = "";
                Parcialidad.CadPago = "";
                Parcialidad.SelloPago = "";

                // The payment currency is the ClaveMoneda of the same detail used for the
                // receiver, so one currency applies to all payment nodes of the receipt.
                Parcialidad.MonedaP = contribuyentemasgrande.ClaveMoneda;

                // Each allocated receivable is reloaded through CuentaPorCobrarService.GetDetail
                // to read its UUID, series, invoice number, exchange rate, payment count, balance
                // and lines.
                foreach (FormaPagoCxC CXCAbonos in formaspagos.cuentasPorCobrar)
                {
                    CXCsvc = new CuentaPorCobrarService(SessionID, Connection, Transaction);
                    CxCInfo = new CuentaPorCobrarInfo();
                    CxCInfo = CXCsvc.GetDetail(CXCAbonos.IdCuentaPorCobrarTit);

                    DoctoRelacionadoInfo doctorelacionado = new DoctoRelacionadoInfo();
                    doctorelacionado.IdDocumento = CxCInfo.UUID.ToString();
                    doctorelacionado.Serie = CxCInfo.Serie;
                    doctorelacionado.Folio = CxCInfo.FolioFactura.ToString();
                    // Find returns null when no collection detail matches the receivable, and
                    // reading ClaveMoneda then throws NullReferenceException, so every allocation
                    // must match a detail of the collection.
                    string monedaDR = Cobranza.Details.Find(x => x.IdCuentaPorCobrarTit == CxCInfo.Identity).ClaveMoneda;
                    doctorelacionado.MonedaDR = monedaDR;
                    doctorelacionado.Divisa = DivisaSvc.GetDetailFromCache(monedaDR);
                    doctorelacionado.TipoCambioDR = CxCInfo.TipoCambio;
                    doctorelacionado.MetodoPagoDR = Cobranza.CondicionesPago;
                    // The installment number is the receivable's stored payment count plus one,
                    // e.g. NumPagos 2 gives installment 3.
                    doctorelacionado.NumParcialidad = CxCInfo.NumPagos + 1;
                    // The previous balance adds this allocation back onto the receivable's current
                    // Saldo: Saldo 300 with Importe 200 gives ImpSaldoAnt 500.
                    doctorelacionado.ImpSaldoAnt = CxCInfo.Saldo + CXCAbonos.Importe;
                    doctorelacionado.ImpPagado = CXCAbonos.Importe;
                    doctorelacionado.ImpSaldoInsoluto = CxCInfo.Saldo + CXCAbonos.Importe - CXCAbonos.Importe;

                    Parcialidad.DocumentosRelacionados.Add(doctorelacionado);

                    // The node was already added to the list above; the clamp changes the same
                    // object, so a negative remaining balance is reported as 0.
                    if (doctorelacionado.ImpSaldoInsoluto < 0)
                        doctorelacionado.ImpSaldoInsoluto = 0;

                    foreach (CuentaPorCobrarDetail item in CxCInfo.Details)
                    {
                        // Share of the receivable covered by this allocation. Example: Importe 500
                        // against Total 2000 gives 0.25; a line with Cantidad 2 and tax Importe 80
                        // then contributes 2 * 80 * 0.25 = 40. A receivable Total of 0 makes this
                        // division throw DivideByZeroException.
                        decimal proporcion = CXCAbonos.Importe / CxCInfo.Total;

                        foreach (Business.Contabilidad.ImpuestoDetailInfo impuesto in item.Impuestos)
                        {
                            // Taxes with TipoAplicacion T are transferred taxes; every other value
                            // is treated as a withholding.
                            if (impuesto.TipoAplicacion == "T")
                            {
                                // Entries are merged by tax identity, so the same tax across lines
                                // and receivables of one payment method accumulates into a single
                                // Traslado.
                                TrasladoInfo Traslado = Imp.Traslados.Find(item1 => item1.IdImpuesto == impuesto.Impuesto.Identity);
                                if (Traslado == null)
                                {
                                    Traslado = new TrasladoInfo();
                                    Traslado.IdImpuesto = impuesto.Impuesto.Identity;
                                    Traslado.Importe = (item.Cantidad * impuesto.Importe) * proporcion;
                                    Traslado.Impuesto = impuesto.Impuesto.Code;
                                    // The stored fraction is scaled to a percentage, e.g. 0.16
                                    // becomes 16; withholdings below carry no rate or factor.
                                    Traslado.TasaOCuota = impuesto.TasaOCuota * 100;
                                    Traslado.TipoFactor = impuesto.TipoFactor;
                                    Imp.Traslados.Add(Traslado);
                                }
                                else
                                {
                                    Traslado.Importe += (item.Cantidad * impuesto.Importe) * proporcion;
                                }
                            }
                            else
                            {
                                // Withholdings merge by tax identity in the same way, keeping only
                                // the id, code and accumulated amount.
                                RetencionInfo Retencion = Imp.Retenciones.Find(item2 => item2.IdImpuesto == impuesto.Impuesto.Identity);
                                if (Retencion == null)
                                {
                                    Retencion = new RetencionInfo();
                                    Retencion.IdImpuesto = impuesto.Impuesto.Identity;
                                    Retencion.Importe = (item.Cantidad * impuesto.Importe) * proporcion;
                                    Retencion.Impuesto = impuesto.Impuesto.Code;
                                    Imp.Retenciones.Add(Retencion);
                                }
                                else
                                {
                                    Retencion.Importe += (item.Cantidad * impuesto.Importe) * proporcion;
                                }
                            }
                        }
                    }
                }
                // A payment method with no allocated receivables gets no tax block, but its
                // payment node is still added.
                if (formaspagos.cuentasPorCobrar.Count > 0)
                    Parcialidad.Impuestos.Add(Imp);
                CFDINew.ComprobanteBase.Pago.Add(Parcialidad);
            }

            // Builds one ComprobantePagoDetail per collection line from the receivable's reloaded
            // balance.
            foreach (CobranzaDetail item in Cobranza.Details)
            {
                CXCsvc = new CuentaPorCobrarService(SessionID, Connection, Transaction);
                CxCInfo = new CuentaPorCobrarInfo();
                CxCInfo = CXCsvc.GetDetail(item.IdCuentaPorCobrarTit);
                // The line amount is added back onto the stored balance: Saldo 300 and Importe 200
                // give SaldoIni 500 and SaldoFin 300.
                CxCInfo.Saldo = CxCInfo.Saldo + item.Importe;

                ComprobantePagoDetail detail = new ComprobantePagoDetail();
                detail.IdCuentaPorCobrarTit = item.IdCuentaPorCobrarTit;
                detail.FechaCuentaPorCobrar = item.FechaCuentaPorCobrar;
                detail.Importe = item.Importe;
                detail.SaldoIni = CxCInfo.Saldo;
                detail.SaldoFin = CxCInfo.Saldo - item.Importe;
                detail.SetAdded();
                CFDINew.Details.Add(detail);
            }

            // The issue date passed is two hours before the current UTC time; the method returns
            // true whenever RegeneraXML completes without throwing.
            fiscalSvc.RegeneraXML(IdCFDSerie, CFDINew.ComprobanteBase, DateTimeOffset.UtcNow.AddHours(-2), IdComprobante);

            return true;
        }

        /// <summary>
        /// Replaces the payment receipt of a collection: cancels the stamped original, or requires
        /// 72 hours since it was affected if it was never stamped, generates a new receipt related
        /// to the original UUID, and repoints the stored payment record to the new fiscal receipt.
        /// </summary>
        public ComprobantePagoInfo Sustituir(CobranzaInfo Cobranza)
        {
            try
            {
                ComprobantePagoService SvcComPago = new ComprobantePagoService(this.SessionID, this.Connection, this.Transaction);

                ComprobantePagoInfo Original = SvcComPago.GetDetail(Cobranza.IdComprobantePago);

                ComprobanteFiscalService ComprobanteSvc = new ComprobanteFiscalService(this.SessionID, this.Connection, this.Transaction);

                // Checked after the original receipt has been read, so a missing receipt fails
                // before this status check.
                if (Cobranza.Status == DocumentStatus.CANCELADO)
                    throw new BusinessException("No puedes sustituir una cobranza cancelada");

                // A stamped original, with a non-blank UUID, is cancelled first; an unstamped one
                // is accepted only once 72 hours have passed since FechaAfectacion, so one
                // affected 71 hours ago is rejected.
                if (Original.ComprobanteBase.TimbreFiscal.UUID.Trim() != "")
                    ComprobanteSvc.Cancelar(Original.ComprobanteBase.Identity, true);
                else if (Original.ComprobanteBase.FechaAfectacion.AddHours(72) > DateTime.Now)
                    throw new BusinessException("El comprobante original no ha sido timbrado y aun no han transcurrido 72 horas para poder sustituirlo");

                // Taken before generation so the new fiscal receipt's minimum date reflects the
                // start of the replacement.
                DateTimeOffset MinFecha = DateTimeOffset.UtcNow.AddHours(-2);
                // Identity, UUID, series and company must be read here, because the next lines
                // replace ComprobanteBase with a new empty ComprobanteFiscalInfo.
                string IdComprobanteOriginal = Original.ComprobanteBase.Identity;
                string UUIDOriginal = Original.ComprobanteBase.TimbreFiscal.UUID;
                int IdCFDSerie = Original.ComprobanteBase.IdSerie;
                int Idempresa = Original.ComprobanteBase.IdEmpresa;
                Original.ComprobanteBase = new ComprobanteFiscalInfo();
                ComprobantePagoInfo COmpNew = SvcComPago.Generar(Original.ComprobanteBase.IdSerie, Cobranza, true);

                ComprobantesRelacionadosInfo comRelacionRelacionFactura = new ComprobantesRelacionadosInfo();
                // Relation type 04 is set and the original UUID is listed as the related receipt
                // of the new one.
                COmpNew.ComprobanteBase.ComprobantesRelacionados.TipoRelacion = "04";
                COmpNew.ComprobanteBase.ComprobantesRelacionados.Comprobantes.Add(UUIDOriginal);
                COmpNew.ComprobanteBase.IdEmpresa = Idempresa;

                ComprobanteFiscalService svcFiscal = new ComprobanteFiscalService(this.SessionID, this.Connection, this.Transaction);
                // The fiscal receipt is generated with the original series and is stored back into
                // Original, so the returned object carries the new fiscal data under the original
                // payment record.
                Original.ComprobanteBase = svcFiscal.Generar(IdCFDSerie, COmpNew.ComprobanteBase, MinFecha);

                // ComprobantesPagoComprobanteFiscalUPD links the existing payment-receipt row,
                // located by Identity and FechaSys, to the new fiscal receipt id.
                StoredProcedure spUpdate = new StoredProcedure("Credit", "ComprobantesPagoComprobanteFiscalUPD", Connection, Transaction);
                spUpdate.Parameters.Add("@ID", DbType.String).Value = Original.Identity;
                spUpdate.Parameters.Add("@FechaSys", DbType.DateTime).Value = Original.FechaSys;
                spUpdate.Parameters.Add("@IdComprobante", DbType.String).Value = Original.ComprobanteBase.Identity;

                spUpdate.Execute();

                return Original;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Only non-business errors get this generic message; BusinessExceptions are
                // rethrown by the previous catch.
                throw new BusinessException("Error al sustituir el comprobante de pago", ex);
            }
        }
        /// <summary>
        /// Generar el archivo PDF de un comprobante fiscal asociado a la cobranza
        /// </summary>
        /// <param name="idCobranza">Identificador de la cobranza</param>
        public FileLink GenerarPdfComprobante(string idCobranza)
        {
            try
            {
                // Follows the chain collection, then payment receipt, then fiscal receipt, and
                // asks ComprobanteFiscalService for a temporary PDF of the fiscal receipt.
                FileLink result = null;
                CobranzaInfo info = this.GetDetail(idCobranza);

                if (info.IdComprobantePago.Trim() != string.Empty)
                {
                    ComprobantePagoService svcComprobantePago = new ComprobantePagoService(
                        Session.SessionID, Connection, Transaction);
                    var ComprobantePago = svcComprobantePago.GetDetail(info.IdComprobantePago);

                    // A payment receipt that exists without a fiscal receipt id is reported with
                    // the payment receipt's Identity.
                    if (ComprobantePago.IdComprobanteFiscal.Trim() != string.Empty)
                    {
                        ComprobanteFiscalService svcComprobanteFiscal = new ComprobanteFiscalService(
                            SessionID,
                            Connection,
                            Transaction);

                        result = svcComprobanteFiscal.GenerarPdfTemporal(ComprobantePago.IdComprobanteFiscal, false);
                    }
                    else
                    {
                        throw new BusinessException(
                            "El Comprobante de pago asociado a la cobranza no ha sido generado. Folio Comprobante de Pago: " + ComprobantePago.Identity);
                    }
                }
                else
                {
                    throw new BusinessException(
                        "El documento de Cobranza no ha generado un comprobante de pago. Folio Cobranza: " + idCobranza);
                }

                return result;

            }
            catch (Exception ex)
            {
                // This catch also receives the BusinessExceptions thrown above, so callers see
                // this outer message with the specific reason as InnerException.
                throw new BusinessException("Error al generar el PDF con la representación impresa del comprobante asociada al cobro: " + idCobranza, ex);
            }
        }

        /// <summary>
        /// Obtener el archivo XML del comprobante fiscal de pago generado
        /// </summary>
        /// <param name="idCobranza">identificador de la docuento de Cobranza</param>
        public FileLink GetXmlComprobante(string idCobranza)
        {
            try
            {
                FileLink result = null;
                // Same chain as the PDF method, ending in GetXmlFile for the stamped fiscal
                // receipt.
                CobranzaInfo info = this.GetDetail(idCobranza);

                if (info.IdComprobantePago.Trim() != string.Empty)
                {
                    ComprobantePagoService svcComprobante = new ComprobantePagoService(Session.SessionID
                        , Connection, Transaction);
                    var ComprobantePago = svcComprobante.GetDetail(info.IdComprobantePago);

                    if (ComprobantePago.IdComprobanteFiscal.Trim() != string.Empty)
                    {
                        ComprobanteFiscalService svcComprobanteFiscal = new ComprobanteFiscalService(
                            SessionID,
                            Connection,
                            Transaction);
                        result = svcComprobanteFiscal.GetXmlFile(ComprobantePago.IdComprobanteFiscal);
                    }
                    else
                    {
                        throw new BusinessException("El comprobante de pago asociado a la cobranza no ha generado el comprobante fiscal. Folio Comprobante pago: " + ComprobantePago.Identity);
                    }
                }
                else
                {
                    throw new BusinessException("El documento de Cobranza no ha generado un comprobante de pago. Folio: " + idCobranza);
                }

                return result;
            }
            catch (Exception ex)
            {
                // As in the PDF method, the specific missing-receipt messages end up as
                // InnerException of this one.
                throw new BusinessException("Error al obtener el xml del comprobante asociado al cobro: " + idCobranza, ex);
            }
        }
        /// <summary>
        /// Cobranza por redondeo
        /// </summary>
        /// <param name="Cobranza"></param>
        public void CobranzaPorRedondeo(CobranzaInfo Cobranza)
        {
            // Settles small leftover balances automatically. When the company has a positive
            // CobranzaRedondeo threshold and a rounding collection type, every line whose
            // remaining Saldo is above 0 and at most the threshold is paid off by a new collection
            // that is saved, activated and applied.
            CobranzaInfo CobranzaRedondeo = new CobranzaInfo();
            CobranzaService CobranzaSrv = new CobranzaService(SessionID, Connection, Transaction);
            // The collection is reloaded so Details, Saldo and FormasPagosDetails come from the
            // database rather than from the caller's object.
            Cobranza = CobranzaSrv.GetDetail(Cobranza.Identity);

            SucursalService SucursalSvc = new SucursalService(SessionID, Connection, Transaction);
            SucursalInfo SucursalInfo = SucursalSvc.GetDetailFromCache(Cobranza.IdSucursal);

            EmpresaService EmpresaSvc = new EmpresaService(SessionID, Connection, Transaction);
            EmpresaInfo Empresa = EmpresaSvc.GetDetailFromCache(SucursalInfo.IdCompany);

            //SI LA EMPRESA TIENE LA CONFIGURACION, GENERA LAS PARTIDAS DE REDONDEO
            if (Empresa.CobranzaRedondeo > 0 && Empresa.IdCobroTipoRedondeo > 0)
            {
                // Example with a threshold of 1.00: a line with Saldo 0.40 gets a rounding line of
                // 0.40 and SaldoFin 0, while lines with Saldo 1.50 or 0 are left alone.
                foreach (CobranzaDetail Detail in Cobranza.Details)
                {
                    if (Detail.Saldo > 0)
                    {
                        if (Detail.Saldo <= Empresa.CobranzaRedondeo)
                        {
                            CobranzaDetail CobranzaDetRedondeo = new CobranzaDetail();
                            CobranzaDetRedondeo.IdCuentaPorCobrarTit = Detail.IdCuentaPorCobrarTit;
                            CobranzaDetRedondeo.FechaCuentaPorCobrar = Detail.FechaCuentaPorCobrar;
                            CobranzaDetRedondeo.Importe = Detail.Saldo;
                            CobranzaDetRedondeo.SaldoFin = 0;
                            CobranzaDetRedondeo.SetAdded();

                            CobranzaRedondeo.Details.Add(CobranzaDetRedondeo);
                        }
                    }
                }
            }

            // Nothing is saved when no line qualified, including when the company has no rounding
            // configuration.
            if (CobranzaRedondeo.Details.Count > 0)
            {
                if (Cobranza.FormasPagosDetails.Count == 0)
                    throw new BusinessException("La cobranza no se puede realizar porque no se ha establecido una forma de pago");

                // The first payment method of the source collection is reused and its Monto is
                // overwritten with the rounding total.
                CobranzaRedondeo.FormasPagosDetails.Add(Cobranza.FormasPagosDetails[0]);
                //Poner al total la forma de pago
                CobranzaRedondeo.FormasPagosDetails[0].Monto = CobranzaRedondeo.Total;

                // Cobro carries the rounding collection's single payment method and the source
                // caja; Aplicar uses its IdCaja to check for an open cut and find the CFD series.
                CobranzaFormaPagoDetail Cobro = new CobranzaFormaPagoDetail
                {
                    FormaPagoDetail = CobranzaRedondeo.FormasPagosDetails,
                };

                Cobro.IdCaja = Cobranza.IdCaja;

                CobranzaRedondeo.FechaAfectacion = DateTime.Today;
                CobranzaRedondeo.CondicionesPago = Cobranza.CondicionesPago;
                CobranzaRedondeo.IdCaja = Cobranza.IdCaja;
                CobranzaRedondeo.IdCobroTipo = Empresa.IdCobroTipoRedondeo;
                CobranzaRedondeo.IdSucursal = Cobranza.IdSucursal;
                // Observaciones and ReferenciaAlf both record the source collection id;
                // ReferenciaAlf is presumably what fxCobranzaTitAutoredondeoID matches when
                // CancelarCobranzaPorRedondeo looks the rounding collection up.
                CobranzaRedondeo.Observaciones = "Cobranza Automatica por redondeo permitido por empresa[" + Cobranza.Identity + "]";

                //aqui vamos a guardar la cobranza que se esta redondeado 
                CobranzaRedondeo.ReferenciaAlf = Cobranza.Identity;

                CobranzaSrv = new CobranzaService(SessionID, Connection, Transaction);
                // Order matters: Update assigns the identity that Activate and Aplicar need.
                // Aplicar on the rounding collection runs CobranzaPorRedondeo again for that new
                // document.
                CobranzaRedondeo = CobranzaSrv.Update(CobranzaRedondeo);
                CobranzaSrv.Activate(CobranzaRedondeo.Identity);
                CobranzaSrv.Aplicar(CobranzaRedondeo, Cobro);
            }
        }

        public void CancelarCobranzaPorRedondeo(CobranzaInfo Cobranza)
        {
            // When a rounding collection exists for this one, its statement payments and payment
            // receipt are reversed through the same helpers used for the main collection.
            string CobranzaRedondeo = getCobranzaPorRedondeo(Cobranza.Identity);
            if (CobranzaRedondeo != string.Empty)
            {
                CobranzaService CobranzaSrv = new CobranzaService(SessionID, Connection, Transaction);
                CobranzaInfo CobranzaInfoRedondeo = CobranzaSrv.GetDetail(CobranzaRedondeo);
                CancelarAbonarCuentasPorCobrar(CobranzaInfoRedondeo);
                CancelarComprobantePago(CobranzaInfoRedondeo);
            }
        }

        public string getCobranzaPorRedondeo(string IdCobranzatit)
        {
            // Reads the id of the automatic rounding collection tied to the given collection; the
            // scalar is cast straight to string.
            FunctionSQL function = new FunctionSQL("Credit", "fxCobranzaTitAutoredondeoID", Connection, Transaction);
            function.Parameters.Add("@IdCobranzatit", DbType.String).Value = IdCobranzatit;
            try
            {
                return (string)function.GetScalar();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al verificar la existencia de una cobranza automatica por redondeo (" + IdCobranzatit + ").", ex);
            }
        }

        public DataTable GetCobranzaRedondeo(string IdCuentaPorCobrarTit, int IdSucursal)
        {
            // Exposes the fxGetCobranzaRedondeo result for a receivable and branch without any
            // wrapping of errors.
            FunctionSQL function = new FunctionSQL("Credit", "fxGetCobranzaRedondeo", Connection, Transaction);
            function.Parameters.Add("@IdCuentaPorCobrar", DbType.String).Value = IdCuentaPorCobrarTit;
            function.Parameters.Add("@IdSucursal", DbType.Int32).Value = IdSucursal;
            return function.GetTable();
        }

        public CobranzaInfo Recalcular(string IdCobranzaTit, bool MarcarLog)
        {
            // Passing zeros makes the full overload read the current status and step from the
            // stored document.
            return Recalcular(IdCobranzaTit, MarcarLog, 0, 0);
        }

        public CobranzaInfo Recalcular(string IdCobranzaTit, bool MarcarLog, int IdStatusActual, int IdWorkflowStepActual)
        {
            CobranzaInfo Cobranza = new CobranzaInfo();
            // Both values must be zero for the stored status and step to be loaded; if only one is
            // zero, the given pair is used as is.
            if (IdStatusActual == 0 && IdWorkflowStepActual == 0)
            {
                Cobranza = GetDetail(IdCobranzaTit);
                IdStatusActual = Cobranza.Status;
                IdWorkflowStepActual = Cobranza.CurrentStep.IdWorkflowStep;
            }

            string Cadena;

            // Puts the header at status 1 and step 0 for the recalculation; the FechaSys condition
            // matches the row through Documents.fxDocumentDate for the same id.
            Cadena = "UPDATE Credit.CobranzasTit SET IdStatus=1, IdWorkflowStep=0 WHERE IdCobranzaTit = @IdCobranzaTit AND FechaSys=Documents.fxDocumentDate(@IdCobranzaTit)";
            SentenceSQL sqlComandoMaster = new SentenceSQL(Cadena, this.Connection, this.Transaction);
            sqlComandoMaster.Parameters.Add("@IdCobranzaTit", DbType.String).Value = IdCobranzaTit;
            sqlComandoMaster.Execute();

            // Reloaded after the status change, so the Update below sees the reset header.
            Cobranza = GetDetail(IdCobranzaTit);

            decimal Total = Cobranza.Total;

            // Every line is marked modified so Update rewrites each one, which makes
            // DesglosarImpuestos and UpdateDetail recompute proportions and taxes.
            Cobranza.Details.ForEach(delegate (CobranzaDetail detail)
            {
                detail.SetModified();
            });

            // A collection without lines is not saved, since Update requires a line with a
            // positive Importe when CondicionesPago is blank.
            if (Cobranza.Details.Count > 0)
                Cobranza = Update(Cobranza);

            Cadena = "UPDATE Credit.CobranzasTitRecalculos SET Reprocesada = 1 WHERE IdCobranzaTit = @IdCobranzaTit";
            sqlComandoMaster = new SentenceSQL(Cadena, this.Connection, this.Transaction);
            sqlComandoMaster.Parameters.Add("@IdCobranzaTit", DbType.String).Value = Cobranza.Identity;

            // The recalculation log is marked as reprocessed only when asked and when lines were
            // saved.
            if (MarcarLog && Cobranza.Details.Count > 0)
                sqlComandoMaster.Execute();

            // Restores the status and step captured at the start; the integers are written into
            // the statement text, while the id stays a parameter.
            Cadena = "UPDATE Credit.CobranzasTit SET IdStatus=" + IdStatusActual.ToString() + ", IdWorkflowStep=" + IdWorkflowStepActual.ToString() + " WHERE IdCobranzaTit = @IdCobranzaTit AND FechaSys=Documents.fxDocumentDate(@IdCobranzaTit)";
            sqlComandoMaster = new SentenceSQL(Cadena, this.Connection, this.Transaction);
            sqlComandoMaster.Parameters.Add("@IdCobranzaTit", DbType.String).Value = IdCobranzaTit;
            sqlComandoMaster.Execute();

            return Cobranza;
        }
        #region Constructors

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="CobranzaService"/>.
        /// </summary>
        /// <param name="sessionID">Identificador de la sesión del usuario.</param>
        /// <param name="connection">Conexión a usar por el servicio.</param>
        /// <param name="transaction">Transacción a usar por el servicio.</param>
        public CobranzaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Credit", "CobranzasTit", "CobranzasDet", "CREDIT_COBRANZA", "IdCobranzaTit", sessionID)
        {
            // The base constructor binds the service to the Credit schema, the CobranzasTit and
            // CobranzasDet tables, document type CREDIT_COBRANZA and key IdCobranzaTit; connection
            // and transaction are kept for every command built afterwards.
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="CobranzaService"/>.
        /// </summary>
        /// <param name="sessionID">Identificador de la sesión del usuario.</param>
        /// <param name="connection">Conexión a usar por el servicio.</param>
        public CobranzaService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="CobranzaService"/>.
        /// </summary>
        /// <param name="sessionID">Identificador de la sesión del usuario.</param>
        public CobranzaService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="CobranzaService"/>.
        /// </summary>
        internal CobranzaService()
            : this(Guid.Empty)
        {
        }
        #endregion
        #region Methods

        public override CobranzaInfo Create()
        {
            // Returns an empty CobranzaInfo for new documents.
            return new CobranzaInfo();
        }

        #region Validaciones
        public bool ValidateDetail(CobranzaInfo Cobranza)
        {
            // Returns true or throws; the only rule checked is that at least one line exists.
            if (Cobranza.Details.Count == 0)
            {
                throw new BusinessException("El cobro debe contener al menos una partida.");
            }

            return true;
        }

        protected override bool ValidateInfo(CobranzaInfo info)
        {
            // The open-cut check runs before the zero-caja check, so a request with IdCaja 0 is
            // first looked up by fxCorteActual and fails there unless that caja has an open cut.
            this.ValidarCorte(info.IdCaja);

            if (info.IdCaja == 0)
            {
                throw new BusinessException("Se debe especificar una caja.");
            }

            // ValidateDetail never returns false, so base validation always runs after it.
            if (this.ValidateDetail(info))
                return base.ValidateInfo(info);
            else
                return true;
        }

        public override CobranzaInfo GetDetail(string documentId)
        {
            // base.GetDetail fills DocInfo with the header row; these extra columns are cast
            // directly and need non-null values, except FechaCuentaPorCobrar.
            CobranzaInfo result = base.GetDetail(documentId);
            result.IdCobroTipo = (int)DocInfo["IdCobroTipo"];
            result.IdCaja = (int)DocInfo["IdCaja"];
            result.IdCorte = new Guid(DocInfo["IdCorte"].ToString());
            result.FolioCorte = (int)DocInfo["FolioCorte"];
            result.CondicionesPago = (string)DocInfo["CondicionesPago"];
            result.Observaciones = (string)DocInfo["Observaciones"];
            result.ReferenciaNum = (long)DocInfo["ReferenciaNum"];
            result.ReferenciaAlf = (string)DocInfo["ReferenciaAlf"];

            result.IdDeposito = (string)DocInfo["IdDeposito"];
            result.FechaDeposito = (DateTime)DocInfo["FechaDeposito"];

            result.IdComprobantePago = (string)DocInfo["IdComprobantePago"];
            result.FechaComprobantePago = (DateTime)DocInfo["FechaComprobantePago"];

            result.IdCuentaPorCobrarTit = (string)DocInfo["IdCuentaPorCobrarTit"];

            // A null receivable date falls back to a fixed sentinel date instead of throwing.
            if (DocInfo["FechaCuentaPorCobrar"] != System.DBNull.Value)
                result.FechaCuentaPorCobrar = (DateTime)DocInfo["FechaCuentaPorCobrar"];
            else
                result.FechaCuentaPorCobrar = new DateTime(1900, 1, 1);

            // Payment methods and per-line taxes are attached last, because both need the loaded
            // Identity, FechaSys and line IDs.
            LoadFormasPagoDetail(result);
            LoadImpuestosDetail(result);
            return result;
        }

        public override CobranzaInfo Update(CobranzaInfo cobranza)
        {
            // A blank CondicionesPago is copied from the first line with a positive Importe;
            // First() throws when no such line exists.
            if (cobranza.CondicionesPago.Trim() == string.Empty)
            {
                CobranzaDetail FirstDetail = cobranza.Details.Where(x => x.Importe > 0).First();
                cobranza.CondicionesPago = FirstDetail.CondicionesPago;
            }

            // Runs before the header parameters are read, so the line subtotals, discounts,
            // proportions and taxes it sets are in place when the header amounts are taken from
            // cobranza.
            this.DesglosarImpuestos(cobranza);

            // These parameters are added to the inherited SPUpdate command before base.Update is
            // called.
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = cobranza.FechaAfectacion;
            SPUpdate.Parameters.Add("@IdCobroTipo", DbType.Int32).Value = cobranza.IdCobroTipo;
            SPUpdate.Parameters.Add("@IdCaja", DbType.Int32).Value = cobranza.IdCaja;
            SPUpdate.Parameters.Add("@CondicionesPago", DbType.String).Value = cobranza.CondicionesPago;
            SPUpdate.Parameters.Add("@IdCuentaPorCobrarTit", DbType.String).Value = cobranza.IdCuentaPorCobrarTit;
            SPUpdate.Parameters.Add("@FechaCuentaPorCobrar", DbType.DateTime).Value = cobranza.FechaCuentaPorCobrar;
            SPUpdate.Parameters.Add("@ReferenciaAlf", DbType.String).Value = cobranza.ReferenciaAlf;
            SPUpdate.Parameters.Add("@ReferenciaNum", DbType.Int64).Value = cobranza.ReferenciaNum;
            SPUpdate.Parameters.Add("@Observaciones", DbType.String).Value = cobranza.Observaciones;
            SPUpdate.Parameters.Add("@SubTotal", DbType.Decimal).Value = cobranza.Subtotal;
            SPUpdate.Parameters.Add("@Descuentos", DbType.Decimal).Value = cobranza.Descuentos;
            SPUpdate.Parameters.Add("@ImpuestosTrasladados", DbType.Decimal).Value = cobranza.ImpuestosTrasladados;
            SPUpdate.Parameters.Add("@ImpuestosRetenidos", DbType.Decimal).Value = cobranza.ImpuestosRetenidos;
            SPUpdate.Parameters.Add("@Total", DbType.Decimal).Value = cobranza.Total;

            //Documento Depósito
            SPUpdate.Parameters.Add("@IdDeposito", DbType.String).Value = cobranza.IdDeposito;
            SPUpdate.Parameters.Add("@FechaDeposito", DbType.DateTime).Value = cobranza.FechaDeposito;

            // The summary taxes are saved with result, which carries the identity and FechaSys of
            // the saved header.
            CobranzaInfo result = base.Update(cobranza);
            this.SaveImpuestos(result, cobranza.Impuestos);

            return result;
        }

        #endregion

        public override CobranzaDetail CreateDetail()
        {
            return new CobranzaDetail();
        }

        /// <summary>
        /// Llena el detalle del documento.
        /// </summary>
        /// <param name="document">Documento.</param>
        /// <param name="details">Detalle del documento.</param>
        protected override void MapDetails(CobranzaInfo document, DataTable details)
        {
            base.MapDetails(document, details);
        }

        /// <summary>
        /// Actualiza un detalle del documento usando parámetros de negocio.
        /// </summary>
        /// <param name="document">Documento.</param>
        /// <param name="docDetail">Detalle del Documento.</param>
        protected override void UpdateDetail(CobranzaInfo document, CobranzaDetail docDetail)
        {
            // Lines with Importe 0 are not written and get no taxes. The @Id parameter is
            // InputOutput: the current ID goes in and the stored line ID comes back.
            if (docDetail.Importe != 0)
            {
                StoredProcedure spUpdate = new StoredProcedure("Credit", "CobranzasDetUPD", Connection, Transaction);

                spUpdate.Parameters.Add("@Id", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
                spUpdate.Parameters.Add("@IdDocumento", DbType.String).Value = document.Identity;
                spUpdate.Parameters.Add("@Fecha", DbType.DateTime).Value = document.FechaSys;
                spUpdate.Parameters.Add("@IdCuentaPorCobrarTit", DbType.String).Value = docDetail.IdCuentaPorCobrarTit;
                spUpdate.Parameters.Add("@FechaCuentaPorCobrar", DbType.DateTime).Value = docDetail.FechaCuentaPorCobrar;
                spUpdate.Parameters.Add("@Proporcion", DbType.Decimal).Value = docDetail.Proporcion;
                spUpdate.Parameters.Add("@Importe", DbType.Decimal).Value = docDetail.Importe;
                spUpdate.Parameters.Add("@Subtotal", DbType.Decimal).Value = docDetail.Subtotal;
                spUpdate.Parameters.Add("@Descuentos", DbType.Decimal).Value = docDetail.Descuentos;
                spUpdate.Parameters.Add("@ImpuestosTrasladados", DbType.Decimal).Value = docDetail.ImpuestosTrasladados;
                spUpdate.Parameters.Add("@ImpuestosRetenidos", DbType.Decimal).Value = docDetail.ImpuestosRetenidos;

                spUpdate.Execute();

                // The returned ID links the line's tax rows in SaveImpuestosDetail, including for
                // lines that were just inserted.
                int newID = (int)spUpdate.Parameters["@Id"].Value;

                this.SaveImpuestosDetail(document, newID, docDetail.Impuestos);
            }
        }
        #endregion

        /// <summary>
        /// Aplica una operación especializada del documento.
        /// </summary>
        /// <param name="document">Documento.</param>
        /// <param name="activity">Actividad.</param>
        protected override void ApplyActivity(CobranzaInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            // APLICACIÓN
            if (activity.Tag == "APPLY")
            {
                // Only the APPLY activity posts payments, but the accounting entry below is
                // requested for every activity applied.
                this.Aplicar(document, options);
            }

            // Entries are generated by document id and activity ID after the activity work is
            // done.
            Miratix.Business.Contabilidad.PolizaService polizaSvc = new Business.Contabilidad.PolizaService(SessionID, Connection, Transaction);
            string resultado = polizaSvc.ContabilizarByDocumento(document.Identity, activity.ID);
        }

        /// <summary>
        /// Cancela una operación especializada del documento.
        /// </summary>
        /// <param name="document">Documento.</param>
        /// <param name="activity">Actividad.</param>
        protected override void CancelActivity(CobranzaInfo document, DocumentTypeInfo docType, Activity activity)
        {
            // APLICACIÓN
            if (activity.Tag == "APPLY")
            {
                // Reversal order: statement payments first, then the payment receipt, then any
                // rounding collection, and last the linked deposit is stepped back.
                this.CancelarAbonarCuentasPorCobrar(document);
                this.CancelarComprobantePago(document);
                CancelarCobranzaPorRedondeo(document);
                this.RetrocederDeposito(document);
            }
        }

        /// <summary>
        /// Aplica un paso de flujo de trabajo.
        /// </summary>
        /// <param name="Documento">Documento.</param>
        /// <param name="idWokflowStep">Identificador del paso de flujo de trabajo.</param>
        /// <param name="stepTag">Nombre del paso de flujo de trabajo.</param>
        /// <param name="arguments">Parámetros adicionales utilizados por el paso de flujo de trabajo.</param>
        protected override void ApplyStep(
            CobranzaInfo Documento,
            DocumentTypeInfo docType,
            int idWokflowStep,
            string stepTag,
            Dictionary<string, object> arguments)
        {
            // Base workflow handling runs first, then the accounting entries for the new step.
            base.ApplyStep(Documento, docType, idWokflowStep, stepTag, arguments);
            Miratix.Business.Contabilidad.PolizaService polizaSvc = new Business.Contabilidad.PolizaService(SessionID, Connection, Transaction);
            string resultado = polizaSvc.ContabilizarByDocumento(Documento.Identity, idWokflowStep);
        }

        /// <summary>
        /// Método que hooking que se llama cuando se efectúa el método <see cref="PreviousStep(string)"/>, 
        /// antes de retroceder el paso de flujo de trabajo.
        /// </summary>
        /// <param name="info">Documento.</param>
        /// <param name="docType">Tipo de documento.</param>
        /// <param name="idWorkflowStep">Identificador del paso actual de flujo de trabajo.</param>
        /// <param name="stepTag">Etiqueta del paso de flujo de trabajo.</param>
        protected override void ApplyingPreviousStep(CobranzaInfo info, DocumentTypeInfo docType, int idWorkflowStep, string stepTag)
        {
            // The entries of the current step are reversed before the base class moves the
            // document back.
            Miratix.Business.Contabilidad.PolizaService polizaSvc = new Business.Contabilidad.PolizaService(SessionID, Connection, Transaction);
            string resultado = polizaSvc.ContabilizarByDocumentoCancel(info.Identity, info.CurrentStep);
            base.ApplyingPreviousStep(info, docType, idWorkflowStep, stepTag);
        }

        public void Aplicar(CobranzaInfo document, Dictionary<string, object> options)
        {
            // STEP_ARGS must be present; the dictionary indexer throws KeyNotFoundException
            // otherwise.
            object argumentos = options["STEP_ARGS"];
            CobranzaFormaPagoDetail CobroObjt;
            if (argumentos is JObject)
            {
                var ja = (JObject)options["STEP_ARGS"];
                // From JSON, the formasPago property is re-serialized and deserialized into
                // CobranzaFormaPagoDetail; a missing property makes ToString fail on null.
                CobroObjt = Newtonsoft.Json.JsonConvert.DeserializeObject<CobranzaFormaPagoDetail>(ja["formasPago"].ToString());
            }
            else if (argumentos is CobranzaFormaPagoDetail)
            {
                CobroObjt = argumentos as CobranzaFormaPagoDetail;
            }
            else
            {
                throw new Exception("Objeto no soportado");
            }

            Aplicar(document, CobroObjt);
        }

        public void Aplicar(CobranzaInfo document, CobranzaFormaPagoDetail Cobro)
        {
            // Statement movements are dated with the date part of FechaAfectacion as held in its
            // own offset.
            Aplicar(document, Cobro, document.FechaAfectacion.DateTime.Date);
        }

        public void Aplicar(CobranzaInfo document, CobranzaFormaPagoDetail Cobro, DateTime FechaMovimientoEstadoCuenta)
        {
            // Applies a collection. The open cut is checked again for the payment's caja, payments
            // are posted to each receivable, payment methods are replaced, reloaded into the
            // document, and then receipt, deposit and rounding steps follow.
            ValidarCorte(Cobro.IdCaja);

            CajaService CajaSvc = new CajaService(SessionID, Connection, Transaction);
            CajaInfo Caja = CajaSvc.GetDetailFromCache(Cobro.IdCaja);

            // Statement payments come before the payment methods are saved, so a failure here
            // leaves payment methods untouched.
            this.AbonarCuentasPorCobrar(document, FechaMovimientoEstadoCuenta);

            //Guardar la forma de pago
            this.UpdateFormaPago(document.Identity, Cobro);
            document.IdCaja = Cobro.IdCaja;
            // Reloads the saved payment methods into document, so the receipt built below sees the
            // methods just stored.
            this.LoadFormasPagoDetail(document);

            CobroTipoService CobroSvc = new CobroTipoService(SessionID, Connection, Transaction);
            CobroTipoInfo info = CobroSvc.GetDetailFromCache(document.IdCobroTipo);

            // A fiscal payment receipt is issued only for condition C and a collection type with
            // ComprobantePago enabled, using the caja's CFD series and company.
            if (document.CondicionesPago == "C" && info.ComprobantePago)
                GenerarComprobantePagoFiscal(Caja.IdCFDSerie, Caja.IdCompany, document);

            // Avanzar el estatus del depósito, si es que existe
            this.AvanzarDeposito(document);
            // Rounding runs last, after the main collection's payments are posted, so it sees the
            // remaining balances.
            CobranzaPorRedondeo(document);
        }

        /// <summary>
        /// Avanza el estatus del documento de Deposito asociado a la cobranza, si es que existe
        /// </summary>
        /// <param name="document"></param>
        public void AvanzarDeposito(CobranzaInfo document)
        {
            // Trim on a null IdDeposito would throw, so the value must be at least an empty
            // string; a non-blank id moves the deposit forward with the APPLY tag.
            if (document.IdDeposito.Trim() != "")
            {
                DepositoService svc = new DepositoService(this.SessionID, this.Connection, this.Transaction);
                svc.NextStep(document.IdDeposito, "APPLY");
            }
        }

        /// <summary>
        /// Retrocede el estatus del documento de Deposito asociado a la cobranza, si es que existe
        /// </summary>
        /// <param name="document"></param>
        public void RetrocederDeposito(CobranzaInfo document)
        {
            // Mirrors AvanzarDeposito, moving the deposit back one workflow step.
            if (document.IdDeposito.Trim() != "")
            {
                DepositoService svc = new DepositoService(this.SessionID, this.Connection, this.Transaction);
                svc.PreviousStep(document.IdDeposito);
            }
        }

        private void AbonarCuentasPorCobrar(CobranzaInfo Cobranza)
        {
            // Posts with today's date instead of the collection's affect date.
            this.AbonarCuentasPorCobrar(Cobranza, DateTime.Today);
        }

        private void AbonarCuentasPorCobrar(CobranzaInfo Cobranza, DateTime FechaMovimiento)
        {
            // The collection type supplies the statement concept, and each line becomes one
            // AbonoEstadoCuenta call for its receivable, debtor and references, tagged with the
            // collection id and FechaSys.
            CobroTipoService CobroSvc = new CobroTipoService(SessionID, Connection, Transaction);
            CobroTipoInfo info = CobroSvc.GetDetailFromCache(Cobranza.IdCobroTipo);

            foreach (CobranzaDetail item in Cobranza.Details)
            {
                CuentaPorCobrarService CXCsvc = new CuentaPorCobrarService(SessionID, Connection, Transaction);
                CXCsvc.AbonoEstadoCuenta(
                    FechaMovimiento,
                    info.IdConcepto,
                    item.IdCuentaPorCobrarTit,
                    item.IdDeudor,
                    item.ReferenciaAlf,
                    item.ReferenciaNum,
                    item.Importe,
                    Cobranza.Identity,
                    Cobranza.FechaSys);
            }
        }


        /// <summary>
        /// Invierte el movimiento de cuenta asociada a la cobranza
        /// </summary>
        /// <param name="Cobranza"></param>
        public void CancelarAbonarCuentasPorCobrar(CobranzaInfo Cobranza)
        {
            // Already cancelled collections are skipped so their payments are not reversed twice.
            if (Cobranza.Status != DocumentStatus.CANCELADO)
            {
                CobroTipoService CobroSvc = new CobroTipoService(SessionID, Connection, Transaction);
                CobroTipoInfo CobroInfo = CobroSvc.GetDetailFromCache(Cobranza.IdCobroTipo);

                foreach (CobranzaDetail item in Cobranza.Details)
                {
                    CuentaPorCobrarService CXCsvc = new CuentaPorCobrarService(SessionID, Connection, Transaction);
                    // The reversal posts the same concept with the amount negated and today's
                    // date, e.g. a line of 250 is posted as -250.
                    CXCsvc.AbonoEstadoCuenta(
                        DateTime.Today,
                        CobroInfo.IdConcepto,
                        item.IdCuentaPorCobrarTit,
                        item.IdDeudor,
                        item.ReferenciaAlf,
                        item.ReferenciaNum,
                        item.Importe * -1,
                        Cobranza.Identity,
                        Cobranza.FechaSys);
                }
            }
        }

        /// <summary>
        /// Cancelar comprobante fiscal
        /// </summary>
        /// <param name="Cobranza"></param>
        public void CancelarComprobantePago(CobranzaInfo Cobranza)
        {
            // A collection without a payment receipt id has nothing to cancel.
            if (Cobranza.IdComprobantePago.Trim() != "")
            {
                ComprobantePagoService ComprobateSvc = new ComprobantePagoService(SessionID, Connection, Transaction);
                ComprobantePagoInfo Comprobante = ComprobateSvc.GetDetail(Cobranza.IdComprobantePago);
                ComprobateSvc.CancelarComprobantePago(Comprobante);
            }
        }

        private void DesglosarImpuestos(CobranzaInfo Cobranza)
        {
            // Recomputes each line's proportion, subtotal, discounts and tax breakdown from its
            // receivable, prorated by the share being paid.
            CuentaPorCobrarService CXCsvc = new CuentaPorCobrarService(SessionID, Connection, Transaction);

            Cobranza.Details.ForEach(delegate (CobranzaDetail Detail)
            {
                // Lines with Importe 0 keep their existing taxes; all others start from an empty
                // tax list.
                if (Detail.Importe != 0)
                {
                    Detail.Impuestos = new List<Business.Contabilidad.ImpuestoDetailInfo>();

                    CXCsvc = new CuentaPorCobrarService(SessionID, Connection, Transaction);

                    // Deleted lines keep an empty tax list and no recomputed amounts.
                    if (Detail.State != "DELETED")
                    {
                        // A receivable already loaded keeps its previous Proporcion and is not
                        // reloaded, checked for cancellation or adjusted again.
                        if (Detail.CuentaPorCobrar.Identity == "")
                        {
                            Detail.CuentaPorCobrar = CXCsvc.GetDetail(Detail.IdCuentaPorCobrarTit);

                            if (Detail.CuentaPorCobrar.Status == DocumentStatus.CANCELADO)
                                throw new BusinessException("La cuenta por cobrar que intenta pagar, esta cancelada");

                            // Example: paying 250 of a receivable with Total 1000 gives Proporcion
                            // 0.25; a Total of 0 throws DivideByZeroException.
                            Detail.Proporcion = Detail.Importe / Detail.CuentaPorCobrar.Total;

                            // The IEPS adjustment below is skipped for condition E.
                            if (Cobranza.CondicionesPago != "E")
                            {
                                Detail.CuentaPorCobrar.Details.ForEach(delegate (CuentaPorCobrarDetail detailCXC)
                                {
                                    decimal IEPSant = 0;
                                    decimal IEPSnew = 0;
                                    decimal IVAIEPSant = 0;
                                    decimal IVAIEPSnew = 0;

                                    // Taxes are visited in ascending tax id order, so an IVA_IEPS
                                    // entry is only rebased when an IEPS entry with a lower id was
                                    // already seen on the same line.
                                    detailCXC.Impuestos.OrderBy(impuestos => impuestos.Impuesto.Identity).ToList().ForEach(delegate (Miratix.Business.Contabilidad.ImpuestoDetailInfo impuesto)
                                    {
                                        Miratix.Business.Contabilidad.ImpuestoService svc = new Business.Contabilidad.ImpuestoService(SessionID, Connection, Transaction);
                                        Miratix.Business.Contabilidad.ImpuestoInfo impuestoInfo = svc.GetDetailFromCache(impuesto.Impuesto.Identity);

                                        //PROCESO PARA CUANDO HAY MAS DE UN IEPS
                                        if (impuestoInfo.Nombre == "IEPS" && (impuesto.TasaOCuota == 1 || impuesto.TasaOCuota == 1.1729m || impuesto.TasaOCuota == 1.17m))
                                        {
                                            //guardando el importe con el anterior iva
                                            IEPSant = impuesto.Importe;
                                            // IEPSant and IEPSnew are read before and after the
                                            // rate is reassigned, so their difference is any
                                            // change that reassignment makes to Importe.
                                            impuesto.TasaOCuota = 1.2616m;
                                            IEPSnew = impuesto.Importe;
                                        }
                                        else
                                        {
                                            // IVA_IEPS taxes take the new IEPS amount as their
                                            // base.
                                            if (impuesto.Clasificacion == "IVA_IEPS" && IEPSnew > 0)
                                            {
                                                //guardar el valor anterior del iva de ieps
                                                IVAIEPSant = impuesto.Importe;

                                                //poner la base del iva del ieps en el nuevo ieps
                                                impuesto.Base = IEPSnew;

                                                //guardar el valor nuevo del iva
                                                IVAIEPSnew = impuesto.Importe;
                                            }
                                        }
                                    });

                                    //aqui vamos a resetear el precio encontrado con el valor anterior
                                    detailCXC.PrecioUnitario = detailCXC.PrecioUnitario - (IEPSnew - IEPSant);

                                    // The unit price was first reduced by the IEPS change. When an
                                    // IEPS rate was rewritten, discounts cascade on that price
                                    // plus the new IEPS, each on what the previous ones left: p
                                    // 100 with 10% then 5% gives Descuento1 10 and Descuento2 4.5.
                                    // IVA bases are then reset to unit price minus total
                                    // discounts.
                                    if (IEPSant > 0)
                                    {
                                        //poniois el precio entre el nuevo ieps
                                        decimal p = detailCXC.PrecioUnitario + IEPSnew;
                                        //vamos a resetear los descuentos
                                        detailCXC.Descuentos.Descuento1 = p * detailCXC.Descuentos.PorcentajeDescuento1;
                                        detailCXC.Descuentos.Descuento2 = (p - detailCXC.Descuentos.Descuento1) * detailCXC.Descuentos.PorcentajeDescuento2;
                                        detailCXC.Descuentos.Descuento3 = (p - detailCXC.Descuentos.Descuento1 - detailCXC.Descuentos.Descuento2) * detailCXC.Descuentos.PorcentajeDescuento3;
                                        detailCXC.Descuentos.Descuento4 = (p - detailCXC.Descuentos.Descuento1 - detailCXC.Descuentos.Descuento2 - detailCXC.Descuentos.Descuento3) * detailCXC.Descuentos.PorcentajeDescuento4;
                                        detailCXC.Descuentos.Descuento5 = (p - detailCXC.Descuentos.Descuento1 - detailCXC.Descuentos.Descuento2 - detailCXC.Descuentos.Descuento3 - detailCXC.Descuentos.Descuento4) * detailCXC.Descuentos.PorcentajeDescuento5;

                                        //vamos a resetear la base del impuesto
                                        detailCXC.Impuestos.Where(i => i.Clasificacion == "IVA").ToList().ForEach(delegate (Business.Contabilidad.ImpuestoDetailInfo iva)
                                        {
                                            //reseteamos la base del iva con los datos "nuevos"
                                            iva.Base = detailCXC.PrecioUnitario - detailCXC.Descuentos.Total;
                                        });

                                        // Marks the line modified so Update writes it again with
                                        // the adjusted receivable data.
                                        Detail.SetModified();
                                    }
                                });
                            }
                        }

                        // Header amounts of the receivable are scaled by the share paid, e.g.
                        // SubTotal 800 at 0.25 gives 200.
                        Detail.Subtotal = Detail.CuentaPorCobrar.SubTotal * Detail.Proporcion;
                        Detail.Descuentos = Detail.CuentaPorCobrar.Descuentos * Detail.Proporcion;

                        // Groups the taxes of every receivable line for this line's receivable by
                        // tax, type, factor, rate and classification, summing base times quantity:
                        // a base of 100 with quantity 2 plus a base of 50 with quantity 1 gives
                        // 250.
                        var query = from det in Cobranza.Details
                                    from det2 in det.CuentaPorCobrar.Details
                                    from imp in det2.Impuestos
                                    where det.IdCuentaPorCobrarTit == Detail.IdCuentaPorCobrarTit
                                    group new
                                    {
                                        imp.Impuesto,
                                        imp.IdImpuesto,
                                        det2.Cantidad,
                                        imp.Base,
                                        imp.TasaOCuota,
                                        det.Proporcion,
                                        imp.TipoAplicacion,
                                        imp.TipoFactor,
                                        imp.Clasificacion
                                    }
                                      by new { imp.Impuesto, IdImpuesto = imp.Impuesto.Identity, imp.TipoAplicacion, imp.TipoFactor, imp.TasaOCuota, imp.Clasificacion } into g
                                    select new
                                    {
                                        g.Key.Impuesto,
                                        g.Key.IdImpuesto,
                                        g.Key.TipoAplicacion,
                                        g.Key.TipoFactor,
                                        g.Key.TasaOCuota,
                                        g.Key.Clasificacion,
                                        Base = g.Sum(x => x.Base * x.Cantidad),
                                        g
                                    };

                        foreach (var item in query)
                        {
                            Miratix.Business.Contabilidad.ImpuestoDetailInfo impuestoCobranza = new Miratix.Business.Contabilidad.ImpuestoDetailInfo();
                            impuestoCobranza.IdImpuesto = item.IdImpuesto;
                            // Each grouped base is scaled by the proportion paid, e.g. 250 at 0.4
                            // gives a collection-line base of 100.
                            impuestoCobranza.Base = item.Base * Detail.Proporcion;
                            impuestoCobranza.Impuesto = item.Impuesto;
                            impuestoCobranza.TipoFactor = item.TipoFactor;
                            impuestoCobranza.TasaOCuota = item.TasaOCuota;
                            impuestoCobranza.Clasificacion = item.Clasificacion;
                            impuestoCobranza.TipoAplicacion = item.TipoAplicacion;

                            decimal importe = impuestoCobranza.Importe;

                            Detail.Impuestos.Add(impuestoCobranza);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Validacion simple para saber si existe un corte de caja vigente para la caja que se está usando
        /// para el cobro de la venta
        /// </summary>
        public void ValidarCorte(int idCaja)
        {
            // Asks a fresh service on the same connection and transaction for the current cut;
            // Guid.Empty means the caja is not open and stops the collection.
            CobranzaService Cobrasvc = new CobranzaService(this.SessionID, this.Connection, this.Transaction);
            Guid IdCorte = Cobrasvc.GetCorteActual(idCaja);
            if (IdCorte == Guid.Empty)
                throw new BusinessException("No se puede realizar el cobro porque la caja a la que pertenece no está abierta.");
        }

        private void SaveImpuestosDetail(CobranzaInfo document, int idCobranzaDetail, List<Miratix.Business.Contabilidad.ImpuestoDetailInfo> impuestos)
        {
            try
            {
                // One CobranzasImpuestosDetUPD call per tax of the line, each starting with @ID 0
                // and linked by line ID, collection id and FechaSys; the rate is sent as a string
                // parameter.
                impuestos.ForEach(delegate (Miratix.Business.Contabilidad.ImpuestoDetailInfo i)
                {
                    StoredProcedure spUpdate = new StoredProcedure("Credit", "CobranzasImpuestosDetUPD", Connection, Transaction);

                    spUpdate.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                    spUpdate.Parameters.Add("@IdCobranzaDet", DbType.Int32).Value = idCobranzaDetail;
                    spUpdate.Parameters.Add("@IdCobranzaTit", DbType.String).Value = document.Identity;
                    spUpdate.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
                    spUpdate.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.Impuesto.Identity;
                    spUpdate.Parameters.Add("@Base", DbType.Decimal).Value = i.Base;
                    spUpdate.Parameters.Add("@TipoFactor", DbType.String).Value = i.TipoFactor; 
                    spUpdate.Parameters.Add("@TasaOCuota", DbType.String).Value = i.TasaOCuota;
                    spUpdate.Parameters.Add("@Importe", DbType.Decimal).Value = i.Importe;
                    spUpdate.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;
                    spUpdate.Parameters.Add("@Clasificacion", DbType.String).Value = i.Clasificacion;

                    spUpdate.Execute();
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar los impuestos de la partida de cobro. " + document.Identity, ex);
            }
        }

        private void LoadImpuestosDetail(CobranzaInfo Cobranza)
        {
            try
            {
                // Loads every tax of the collection in one query, resolves each tax from the
                // ImpuestoService cache, and hands each line the rows whose IdDetail equals the
                // line ID.
                FunctionSQL function = new FunctionSQL("Credit", "fxCobranzasImpuestosDetail", Connection, Transaction);
                function.Parameters.Add("@IdCobranzaTit", DbType.String).Value = Cobranza.Identity;
                function.Parameters.Add("@FechaSys", DbType.DateTime).Value = Cobranza.FechaSys;

                DataTable dt = function.GetTable();

                List<Miratix.Business.Contabilidad.ImpuestoDetailInfo> Impuestos = DataTableUtils.ToList<Miratix.Business.Contabilidad.ImpuestoDetailInfo>(dt);

                Impuestos.ForEach(delegate (Miratix.Business.Contabilidad.ImpuestoDetailInfo i)
                {
                    Miratix.Business.Contabilidad.ImpuestoService svc = new Business.Contabilidad.ImpuestoService(SessionID, Connection, Transaction);
                    i.Impuesto = svc.GetDetailFromCache(i.IdImpuesto);
                });

                Cobranza.Details.ForEach(delegate (CobranzaDetail detail)
                {
                    // Lines without matching rows get an empty list, and rows whose IdDetail
                    // matches no line are dropped.
                    detail.Impuestos = Impuestos.FindAll(i => i.IdDetail == detail.ID);
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el detalle de impuestos de la cobranza: " + Cobranza.Identity, ex);
            }
        }

        private void SaveImpuestos(CobranzaInfo document, List<Miratix.Business.Contabilidad.ImpuestoResumenInfo> impuestos)
        {
            try
            {
                // Stores the header-level tax summary from cobranza.Impuestos, one row per summary
                // entry, each with @ID 0, the tax id, amount and application type.
                impuestos.ForEach(delegate (Miratix.Business.Contabilidad.ImpuestoResumenInfo i)
                {
                    StoredProcedure spUpdate = new StoredProcedure("Credit", "CobranzasImpuestosUPD", Connection, Transaction);

                    spUpdate.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                    spUpdate.Parameters.Add("@IdCobranzaTit", DbType.String).Value = document.Identity;
                    spUpdate.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
                    spUpdate.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.Impuesto.Identity;
                    spUpdate.Parameters.Add("@Importe", DbType.Decimal).Value = i.Importe;
                    spUpdate.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;

                    spUpdate.Execute();
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar el resumen de impuestos de la cobranza: " + document.Identity, ex);
            }
        }
    }
}
