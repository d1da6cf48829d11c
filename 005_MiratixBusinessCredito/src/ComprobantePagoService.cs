/*
 * Builds, stamps and regenerates payment receipts from collection documents. Generar turns a
 * collection into a payment receipt with one fixed concept line, one payment entry per payment
 * form with its related receivables and prorated taxes, and one detail line per collected
 * receivable. Unless it is only calculating, it then generates the fiscal receipt, saves and
 * activates the payment receipt, and writes the receipt id back onto the collection. Timbrar and
 * GenerarXML each reload a saved receipt through a fresh service on the same connection and
 * transaction, then stamp or regenerate its fiscal receipt. GenerarXML finds the collection
 * through GetIdCobranza, which reads that write-back.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Business.Contabilidad;
using ComprobanteFiscal = Miratix.Business.Contabilidad.ComprobanteFiscal;
using Miratix.Business.Contabilidad.ComprobanteFiscal;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using System.Linq;


namespace Miratix.Business.Credito
{
    /// <summary>
    /// Generar Comprobantes de Pago
    /// </summary>
    public partial class ComprobantePagoService : DocumentService<ComprobantePagoInfo, ComprobantePagoDetail>
    {
        //metodo para timbrar el comprobante fiscal.
        public void Timbrar(string IdComprobantePago)
        {
            // Declared outside the try so the catch can log whichever fiscal receipt was loaded;
            // it is still null, and logs as empty through ?., when the failure comes before that
            // read.
            ComprobanteFiscalInfo comprobanteFiscalInfo = null;
            try
            {
                // A separate instance on the same session, connection and transaction loads the
                // payment receipt; its GetDetail also fills ComprobanteBase, whose Identity
                // selects the fiscal receipt to stamp.
                ComprobantePagoService comprobantePagoService = new (SessionID, Connection, Transaction);
                ComprobantePagoInfo comprobantePagoInfo = comprobantePagoService.GetDetail(IdComprobantePago);
                ComprobanteFiscalService comprobanteFiscalService = new (SessionID, Connection, Transaction);
                comprobanteFiscalInfo = comprobanteFiscalService.GetDetail (comprobantePagoInfo.ComprobanteBase.Identity);
                comprobanteFiscalService.Timbrar(comprobanteFiscalInfo);
            }
            catch (Exception ex)
            {
                // Every exception ends here and is written to the event log only when tracing is
                // enabled; the caller receives no exception in either case.
                if (Server.TraceEnabled)
                    Miratix.Kernel.Tracing.EventLog.WriteEntry("Problemas en Timbrando comprobante: " + comprobanteFiscalInfo?.Identity + ". Cadena original: " +
                        comprobanteFiscalInfo?.CadenaOriginal, EventLogType.Error);
            }
        }

        public void GenerarXML(string IdComprobantePago)
        {
            try
            {
                ComprobantePagoService comprobantePagoService = new(SessionID, Connection, Transaction);
                ComprobantePagoInfo comprobantePagoInfo = comprobantePagoService.GetDetail(IdComprobantePago);
                CobranzaService cobranzaService = new (SessionID, Connection, Transaction);
                ComprobanteFiscalService comprobanteFiscalService = new(SessionID, Connection, Transaction);
                CajaService cajaService = new (SessionID, Connection, Transaction);
                // The collection is found through Credit.CobranzasTit.IdComprobantePago, which
                // Generar sets when it writes the receipt id back.
                string IdCobranza = comprobantePagoService.GetIdCobranza(IdComprobantePago);
                CobranzaInfo cobranzaInfo = cobranzaService.GetDetail(IdCobranza);
                CajaInfo cajaInfo = new();
                // The cash register is loaded into the cajaInfo passed in, only to supply the
                // IdCFDSerie for regeneration; the existing fiscal receipt identity is passed
                // along with the collection.
                cajaService.GetDetail(cobranzaInfo.IdCaja, cajaInfo, true);

                cobranzaService.RegenerarComprobantePagoFiscal(cajaInfo.IdCFDSerie,1, cobranzaInfo, comprobantePagoInfo.ComprobanteBase.Identity);
            }
            catch (Exception ex)
            {
                // Unlike Timbrar, failures are rethrown as a BusinessException that keeps the
                // original as the inner exception.
                throw new BusinessException("Error al generar el comprobante fiscal.", ex);
            }
        }

        /// <summary>
        /// With SoloCalcular true the receipt is only built in memory: nothing is generated, saved
        /// or linked, and it has no fiscal identity. Cobranza needs at least one payment form and
        /// one detail, because First() throws on an empty sequence.
        /// </summary>
        public ComprobantePagoInfo Generar(int IdCFDSerie, CobranzaInfo Cobranza, bool SoloCalcular)
        {
            CuentaPorCobrarInfo CxCInfo;
            ComprobantePagoInfo comprobanteInfo = new();
            ComprobanteFiscalService comprobanteFiscalService = new (SessionID, Connection, Transaction);
            CuentaPorCobrarService cuentaPorCobrarService = new (SessionID, Connection, Transaction);
            ContribuyenteService contribuyenteService = new (SessionID, Connection, Transaction);
            Contabilidad.EmpresaService empresaService = new (SessionID, Connection, Transaction);
            // Each payment form gets its own tax summary, which collects the taxes of its
            // receivables and is added once to that payment.
            ImpuestosInfo impuestosInfo = new();
            ContribuyenteInfo contribuyenteInfo = new();
            Contabilidad.EmpresaInfo empresaInfo = new();
            Miratix.Kernel.Security.SucursalInfo SucursalInfo = new Miratix.Kernel.Security.SucursalInfo();
            Miratix.Kernel.Security.SucursalService SucursalService = new Miratix.Kernel.Security.SucursalService(SessionID, Connection, Transaction);

            SucursalInfo = SucursalService.GetDetailFromCache(Cobranza.IdSucursal);
            FormaPagoDetail formaPago = Cobranza.FormasPagosDetails.OrderByDescending(x => x.Monto).First();
            // The receiver is the customer on the detail with the greatest IdContribuyente, and
            // that detail's ClaveMoneda is used as the currency of every payment, so a collection
            // mixing customers yields one receipt for that single receiver.
            CobranzaDetail DetalleCliente = Cobranza.Details.OrderByDescending(x => x.IdContribuyente).First();

            comprobanteInfo.ComprobanteBase.TipoComprobante = "P";
            comprobanteInfo.ComprobanteBase.LugarExpedicion = SucursalInfo.Domicilio.CodigoPostal;

            DivisaService divisaService = new (SessionID, Connection, Transaction);
            // The receipt currency is taken from the cache by the code "XXX" and is also used for
            // the concept line below. Forma and método de pago stay empty at receipt level; each
            // PagoInfo carries its own payment form.
            comprobanteInfo.ComprobanteBase.Divisa = divisaService.GetDetailFromCache("XXX");
            comprobanteInfo.ComprobanteBase.FormaPago = "";
            comprobanteInfo.ComprobanteBase.MetodoPago = "";

            //sustituir RFC del Emisor
            empresaInfo = empresaService.GetDetailFromCache(SucursalInfo.IdCompany);
            // The issuer is resolved in order: branch, then its company, then the company's
            // contribuyente, which supplies the RFC and legal name; the fiscal regime comes from
            // the company.
            comprobanteInfo.ComprobanteBase.IdEmpresa = SucursalInfo.IdCompany;
            contribuyenteInfo = contribuyenteService.GetDetailFromCache(empresaInfo.IdContribuyente);
            comprobanteInfo.ComprobanteBase.Emisor.RFC = contribuyenteInfo.RFC;
            comprobanteInfo.ComprobanteBase.Emisor.Nombre = contribuyenteInfo.RazonSocial;
            comprobanteInfo.ComprobanteBase.Emisor.RegimenFiscal = empresaInfo.IdRegimenFiscal.ToString();

            //sustituir RFC del Receptor
            contribuyenteInfo = contribuyenteService.GetDetailFromCache(DetalleCliente.IdContribuyente);
            // Receiver data comes from DetalleCliente's contribuyente; UsoCFDI is then replaced by
            // the fixed "P01", so the customer's ClaveUsoCFDI does not reach the receipt.
            comprobanteInfo.ComprobanteBase.IdContribuyente = DetalleCliente.IdContribuyente;
            comprobanteInfo.ComprobanteBase.Receptor.RFC = contribuyenteInfo.RFC;
            comprobanteInfo.ComprobanteBase.Receptor.Nombre = contribuyenteInfo.RazonSocial;
            comprobanteInfo.ComprobanteBase.Receptor.ResidenciaFiscal = "";
            comprobanteInfo.ComprobanteBase.Receptor.NumRegIdTrib = "";
            comprobanteInfo.ComprobanteBase.Receptor.UsoCFDI = contribuyenteInfo.ClaveUsoCFDI;
            //sustituir RFC del Receptor: por defecto P01
            comprobanteInfo.ComprobanteBase.Receptor.UsoCFDI = "P01";
            
            //conceptos
            ComprobanteFiscalDetail comprobanteFiscalDetail;
            // A single concept line with quantity 1, fixed product and unit keys and the receipt
            // currency; no amount is set on it here.
            comprobanteFiscalDetail = new ComprobanteFiscalDetail(comprobanteInfo.ComprobanteBase.Divisa);
            comprobanteFiscalDetail.Cantidad = 1;
            comprobanteFiscalDetail.ClaveSAT = "84111506";
            comprobanteFiscalDetail.ClaveUnidadMedida = "ACT"; //Actividad;
            comprobanteFiscalDetail.Descripcion = "Pago";
            comprobanteInfo.ComprobanteBase.Details.Add(comprobanteFiscalDetail);

            ComprobanteFiscal.PagoInfo pago;
            foreach (FormaPagoDetail formaPagoCob in Cobranza.FormasPagosDetails)
            {
                pago = new PagoInfo();
                impuestosInfo = new();
                pago.FechaPago = formaPagoCob.Fecha.UtcDateTime;
                // Year 1 means the form's date held the default value. For IdFormaPago 1 such a
                // date becomes the current local time; other forms keep the year-1 date.
                if (formaPagoCob.IdFormaPago == 1 && pago.FechaPago.Year == 1)
                    pago.FechaPago = DateTime.Now;
                pago.FormaPagoP = formaPagoCob.FormaPago.FormaPagoBase.Code;
                // NumOperacion is assigned twice, first Referencia and then NumeroOperacion, so
                // the value kept is NumeroOperacion.
                pago.NumOperacion = formaPagoCob.Referencia;
                pago.CtaOrdenante = formaPagoCob.CuentaOrdenante;
                pago.CtaBeneficiario = formaPagoCob.CuentaBeneficiario;
                pago.RfcEmisorCtaOrd = formaPagoCob.RfcOrdenante;
                pago.RfcEmisorCtaBen = formaPagoCob.RfcBeneficiario;
                pago.NumOperacion = formaPagoCob.NumeroOperacion;
                pago.TipoCadPago = formaPagoCob.TipoCadenaPago;
                //Nombre del banco extranjero.
                string nombreBanco = "";
                // The bank name is filled only when IdBanco is positive; otherwise NomBancoOrdExt
                // stays empty.
                if (formaPagoCob.IdBanco > 0)
                {
                    BancoService bancoService = new (SessionID, Connection, Transaction);
                    BancoInfo banco = bancoService.GetDetailFromCache(formaPagoCob.IdBanco);
                    nombreBanco = banco.Nombre;
                }
                pago.NomBancoOrdExt = nombreBanco;
                // The payment exchange rate is the selling rate from MonedaP's currency to the
                // company's; LoadTipoCambio gives 1 when they are the same or no rate is stored.
                pago.TipoCambioP = divisaService.LoadTipoCambio(divisaService.GetDetailFromCache(DetalleCliente.ClaveMoneda).Identity, empresaInfo.IdDivisa, SucursalInfo.IdCompany).PrecioVenta;
                pago.CertPago = "";
                pago.CadPago = "";
                pago.SelloPago = "";

                //sustituir tipo Moneda de Pago
                pago.MonedaP = DetalleCliente.ClaveMoneda;


                //Sustituir impuestos
                foreach (FormaPagoCxC cxc in formaPagoCob.cuentasPorCobrar)
                {
                    // Each receivable is reloaded from storage, so Saldo, NumPagos, Total and the
                    // tax lines are the stored values, not those on the collection.
                    cuentaPorCobrarService = new (SessionID, Connection, Transaction);
                    CxCInfo = new ();
                    CxCInfo = cuentaPorCobrarService.GetDetail(cxc.IdCuentaPorCobrarTit);

                    //sustituir los campos en los documentos relacionados.
                    ComprobanteFiscal.DoctoRelacionadoInfo doc = new();
                    doc.IdDocumento = CxCInfo.UUID.ToString();
                    doc.Serie = CxCInfo.Serie;
                    doc.Folio = CxCInfo.FolioFactura.ToString();
                    // The currency comes from the collection detail for the same receivable; if no
                    // detail matches, Find returns null and reading ClaveMoneda throws.
                    var moneda = Cobranza.Details.Find(x => x.IdCuentaPorCobrarTit == CxCInfo.Identity).ClaveMoneda;
                    doc.MonedaDR = moneda;
                    doc.Divisa = divisaService.GetDetailFromCache(moneda);
                    doc.TipoCambioDR = CxCInfo.TipoCambio;
                    doc.MetodoPagoDR = Cobranza.CondicionesPago;
                    // The installment number counts stored payments plus this one: NumPagos 2
                    // gives parcialidad 3.
                    doc.NumParcialidad = CxCInfo.NumPagos + 1;
                    // The stored Saldo is treated as already net of this payment, so the paid
                    // amount is added back: Saldo 300 and Importe 200 give ImpSaldoAnt 500,
                    // ImpPagado 200 and ImpSaldoInsoluto 300.
                    doc.ImpSaldoAnt = CxCInfo.Saldo + cxc.Importe;
                    doc.ImpPagado = cxc.Importe;
                    doc.ImpSaldoInsoluto = CxCInfo.Saldo + cxc.Importe - cxc.Importe;
                    pago.DocumentosRelacionados.Add(doc);
                    // A remaining balance below zero is set to zero, so a Saldo of -5 yields 0.
                    if (doc.ImpSaldoInsoluto < Decimal.Zero) 
                        doc.ImpSaldoInsoluto = Decimal.Zero;

                    foreach (CuentaPorCobrarDetail Detail in CxCInfo.Details)
                    {
                        // This is the share of the receivable covered by this payment, applied to
                        // every tax line. Importe 500 on a Total of 1000 gives 0.5, so a tax of 80
                        // on 2 units adds 2 × 80 × 0.5 = 80. A Total of 0 makes the decimal
                        // division throw DivideByZeroException.
                        decimal prorrateo = cxc.Importe/CxCInfo.Total;
                        foreach (ImpuestoDetailInfo impuesto in Detail.Impuestos)
                        {
                            // TipoAplicacion "T" goes to transfers; any other value is handled as
                            // a withholding.
                            if (impuesto.TipoAplicacion == "T")
                            {
                                // Taxes are merged by IdImpuesto across all lines and receivables
                                // of this payment form. The first match creates the entry with its
                                // rate and factor, and later matches only add to Importe.
                                var trasladoInfo = impuestosInfo.Traslados.Find(item => item.IdImpuesto == impuesto.Impuesto.Identity);
                                if (trasladoInfo == null)
                                {
                                    trasladoInfo = new();
                                    trasladoInfo.IdImpuesto = impuesto.Impuesto.Identity;
                                    trasladoInfo.Importe = Detail.Cantidad * impuesto.Importe * prorrateo;
                                    trasladoInfo.Impuesto = impuesto.Impuesto.Code;
                                    // The stored rate is scaled by 100, so 0.16 becomes 16.
                                    trasladoInfo.TasaOCuota = impuesto.TasaOCuota * 100;
                                    trasladoInfo.TipoFactor = impuesto.TipoFactor;
                                    impuestosInfo.Traslados.Add(trasladoInfo);
                                }
                                else
                                    trasladoInfo.Importe += Detail.Cantidad * impuesto.Importe * prorrateo;
                            }
                            else
                            {
                                // Withholdings merge the same way but record no rate or factor.
                                var retencionInfo = impuestosInfo.Retenciones.Find(item => item.IdImpuesto == impuesto.Impuesto.Identity);
                                if (retencionInfo == null)
                                {
                                    retencionInfo = new();
                                    retencionInfo.IdImpuesto = impuesto.Impuesto.Identity;
                                    retencionInfo.Importe = Detail.Cantidad * impuesto.Importe * prorrateo;
                                    retencionInfo.Impuesto = impuesto.Impuesto.Code;
                                    impuestosInfo.Retenciones.Add(retencionInfo);
                                }
                                else
                                    retencionInfo.Importe += Detail.Cantidad * impuesto.Importe * prorrateo;
                            }
                        }
                    }
                }
                //Agregar Impuestos
                if (formaPagoCob.cuentasPorCobrar.Count > 0)
                    pago.Impuestos.Add(impuestosInfo);
                //agregar el pago 
                comprobanteInfo.ComprobanteBase.Pago.Add(pago);
            }

            //Registrar las cobranzas en el comprobante de Pago.
            ComprobantePagoDetail cpd;
            // Separate from the payment-form loop, this adds one detail line per collection
            // detail. UpdateDetail later writes each line with the header id and date.
            foreach (CobranzaDetail cob in Cobranza.Details)
            {
                cuentaPorCobrarService = new(SessionID, Connection, Transaction);
                CxCInfo = new ();
                CxCInfo = cuentaPorCobrarService.GetDetail(cob.IdCuentaPorCobrarTit);
                // As with ImpSaldoAnt, the paid amount is added back, so SaldoIni is the balance
                // before payment and SaldoFin the stored one: Saldo 300 and Importe 200 give 500
                // and 300.
                CxCInfo.Saldo = CxCInfo.Saldo + cob.Importe;
                cpd = new ComprobantePagoDetail();
                cpd.IdCuentaPorCobrarTit = cob.IdCuentaPorCobrarTit;
                cpd.FechaCuentaPorCobrar = cob.FechaCuentaPorCobrar;
                cpd.Importe = cob.Importe;
                cpd.SaldoIni = CxCInfo.Saldo;
                cpd.SaldoFin = CxCInfo.Saldo - cob.Importe;
                cpd.SetAdded();
                comprobanteInfo.Details.Add(cpd); 
            }

            // The fiscal receipt records the collection as its source document and date.
            comprobanteInfo.ComprobanteBase.IdDocumento = Cobranza.Identity;
            comprobanteInfo.ComprobanteBase.FechaDocumento = Cobranza.FechaSys;

            if (!SoloCalcular)
            {
                // The generated fiscal receipt replaces ComprobanteBase. Its Identity and FechaSys
                // are copied onto the payment receipt and are also what the Update override sends
                // as @IdComprobanteFiscal and @FechaComprobanteFiscal.
                comprobanteInfo.ComprobanteBase = comprobanteFiscalService.Generar(IdCFDSerie, comprobanteInfo.ComprobanteBase);

                //Actualizar los datos del comprobante fiscal en el comprobante de pago.
                comprobanteInfo.IdComprobanteFiscal = comprobanteInfo.ComprobanteBase.Identity;
                comprobanteInfo.FechaComprobanteFiscal = comprobanteInfo.ComprobanteBase.FechaSys;
                // Update returns the saved receipt, and its Status decides activation: only a
                // BORRADOR receipt is activated.
                comprobanteInfo = Update(comprobanteInfo);

                //Activar el comprobante de pago.
                if (comprobanteInfo.Status == DocumentStatus.BORRADOR)
                    Activate(comprobanteInfo.Identity);

                //Actualizar comprobante de Pago en el documento de Cobranza.
                StoredProcedure spComprobante = new StoredProcedure("Credit", "CobranzasTitSetComprobantePago", Connection, Transaction);
                // Writes the new receipt id and date onto the collection. GetIdCobranza reads this
                // link back, so GenerarXML finds the collection only after this step.
                spComprobante.Parameters.Add("@IdCobranzaTit", System.Data.DbType.String).Value = Cobranza.Identity;
                spComprobante.Parameters.Add("@IdComprobantePago", System.Data.DbType.String).Value = comprobanteInfo.Identity;
                spComprobante.Parameters.Add("@FechaComprobantePago", System.Data.DbType.DateTime).Value = comprobanteInfo.FechaSys;
                spComprobante.Execute();
            }

            return comprobanteInfo;
        }
        

    }
}
