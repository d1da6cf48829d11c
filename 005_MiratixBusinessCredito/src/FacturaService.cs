/*
 * Builds the comprobante fiscal for a factura from its pending cuentas por cobrar, stamps it,
 * rebuilds its addenda, and stores and reads facturas through the DocumentService base. Generar is
 * the core path. It takes the deudor, serie, sucursal, currency and dates from the first cuenta
 * por cobrar, resolves emisor and receptor data, and builds conceptos, plain or grouped. It then
 * rolls up federal and local taxes and either returns the computed factura or hands it to
 * ComprobanteFiscalService and saves it with Update. RegenerarComprobante reuses Generar in
 * calculate-only mode to issue a replacement comprobante linked to the old UUID. Every helper
 * service is created with this instance's SessionID, Connection and Transaction, so all the work
 * shares one connection and transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Kernel.Business;
using Miratix.Kernel.Tracing;
using Miratix.Business.Contabilidad;
using ComprobanteFiscal = Miratix.Business.Contabilidad.ComprobanteFiscal;
using Miratix.Kernel.Common;
using Miratix.Data;
using Miratix.Business.Contabilidad.WalMart;
using Miratix.Business.Contabilidad.Dalvolio;
using Miratix.Business.Contabilidad.Oxxo;
using Miratix.Business.Contabilidad.AMECE;
using Miratix.Business.Contabilidad.CasaLey;
using Miratix.Kernel.General;
using Miratix.Kernel;
using static Miratix.Kernel.Server;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Service for the Credit facturas header and detail rows. Each FacturaDetail links one cuenta
    /// por cobrar, and those cuentas supply the data the comprobante is built from.
    /// </summary>
    public class FacturaService : DocumentService<FacturaInfo, FacturaDetail>
    {
        /// <summary>
        /// Runs the full path (SoloCalcular false) with the current UTC time moved back two hours
        /// as the comprobante date. The comprobante is generated and the factura is saved through
        /// Update.
        /// </summary>
        public FacturaInfo Generar(FacturaInfo factura)
        {
            return this.Generar(DateTimeOffset.UtcNow.AddHours(-2), factura, false);
        }

        /// <summary>
        /// Issues a replacement comprobante for a factura that already has one. The current
        /// comprobante is blanked and Generar runs in calculate-only mode, so nothing is saved. The
        /// result is given relation type "04" pointing at the old UUID.
        /// ComprobanteFiscalService.Generar then creates it with the serie of the first cuenta por
        /// cobrar. The factura row itself is not updated here; the caller receives the factura
        /// holding the new comprobante.
        /// </summary>
        public FacturaInfo RegenerarComprobante(FacturaInfo factura)
        {
            try
            {
                DateTimeOffset fecha = DateTimeOffset.UtcNow.AddHours(-2);
                string comprobanteOriginalId = factura.ComprobanteFiscal.Identity;
                // The old UUID must be captured before the comprobante is replaced below, because
                // the new empty ComprobanteFiscalInfo carries no timbre.
                string uuidSustituido = factura.ComprobanteFiscal.TimbreFiscal.UUID;
                //Primero le quitamos el comprobante actual, para que no afecte el nuevo comprobante que se timbrará.
                factura.ComprobanteFiscal = new ComprobanteFiscalInfo();
                // With SoloCalcular true, Generar fills emisor, receptor, conceptos and taxes but
                // skips ComprobanteFiscalService and Update. No comprobante or factura record is
                // written at this point.
                factura = Generar(fecha, factura, true);
                ComprobanteFiscal.ComprobantesRelacionadosInfo comprobantesRelacionados = new ComprobanteFiscal.ComprobantesRelacionadosInfo();
                // This overwrites any TipoRelacion that Generar copied from the cuentas por
                // cobrar. Any UUIDs Generar appended stay in the list next to the replaced one.
                factura.ComprobanteFiscal.ComprobantesRelacionados.TipoRelacion = "04";
                factura.ComprobanteFiscal.ComprobantesRelacionados.Comprobantes.Add(uuidSustituido);
                ComprobanteFiscalService comprobanteService = new ComprobanteFiscalService(SessionID, Connection, Transaction);
                int idSerieComprobante = factura.Details.First().CuentaPorCobrar.IdCFDSerie;
                // The fecha taken at the start is reused here, so the calculated comprobante and
                // the generated one share a single date.
                factura.ComprobanteFiscal = comprobanteService.Generar(idSerieComprobante, factura.ComprobanteFiscal, fecha);
                return factura;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar el comprobante de la factura", ex);
            }
        }

        /// <summary>
        /// Builds the comprobante fiscal for factura. It needs at least one detail, each with its
        /// CuentaPorCobrar loaded; MapDetails loads them when a factura is read from the database.
        /// The first cuenta por cobrar supplies deudor, serie, sucursal, dates, currency, exchange
        /// rate and payment conditions. The rest only add conceptos, taxes and related UUIDs. Any
        /// failure, including the empty-details check, reaches the caller as a BusinessException
        /// carrying the general message from the catch below.
        /// </summary>
        public FacturaInfo Generar(DateTimeOffset fechaComprobante, FacturaInfo factura, bool SoloCalcular)
        {
            FacturaInfo returnObject = null;
            int idSerieComprobante = 0;

            try
            {
                // This BusinessException is caught by the catch at the end of the method and
                // wrapped again. Callers see the general message, with this one as the inner
                // exception.
                if (factura.Details.Count == 0)
                    throw new BusinessException("La factura debe contener al menos una cuenta por cobrar pendiente de factura.");

                factura.IdDeudor = factura.Details.First().CuentaPorCobrar.IdDeudor;
                idSerieComprobante = factura.Details.First().CuentaPorCobrar.IdCFDSerie;

                // CargarEmpresa runs before IdSucursal is copied from the first cuenta por cobrar
                // further down, so it sees the sucursal or empresa the caller put on the factura.
                // When a sucursal is set, it also overwrites factura.IdEmpresa.
                Contabilidad.EmpresaInfo empresa = CargarEmpresa(factura);
                factura.ComprobanteFiscal.Emisor.RFC = empresa.Contribuyente.RFC;
                factura.ComprobanteFiscal.Emisor.Nombre = empresa.Contribuyente.RazonSocial;
                factura.ComprobanteFiscal.Emisor.RegimenFiscal = empresa.IdRegimenFiscal.ToString();
                DeudorService deudorService = new DeudorService(this.SessionID, this.Connection, this.Transaction);
                DeudorInfo deudor = new DeudorInfo();
                // GetDetail fills the DeudorInfo passed in, which is then the only source of
                // receptor data for the rest of the method.
                deudorService.GetDetail(factura.IdDeudor, deudor, false);
                // These fields are written into the existing receptor Domicilio. When the deudor
                // is a valid contribuyente, each branch below replaces the whole Domicilio, so
                // this copy only survives for the generic receptor.
                factura.ComprobanteFiscal.Receptor.Domicilio.Calle = deudor.Domicilio.Calle;
                factura.ComprobanteFiscal.Receptor.Domicilio.NumeroExterior = deudor.Domicilio.NumeroExterior;
                factura.ComprobanteFiscal.Receptor.Domicilio.NumeroInterior = deudor.Domicilio.NumeroInterior;
                factura.ComprobanteFiscal.Receptor.Domicilio.Colonia = deudor.Domicilio.Colonia;
                factura.ComprobanteFiscal.Receptor.Domicilio.CodigoPostal = deudor.Domicilio.CodigoPostal;
                factura.ComprobanteFiscal.Receptor.Domicilio.IdPoblacion = deudor.Domicilio.IdPoblacion;
                // Addenda, GLN, supplier number and order and remission data are copied for every
                // receptor. GenerarAdenda repeats most of them, so RegenerarAdenda, which does not
                // pass through here, also gets them.
                factura.ComprobanteFiscal.IdAddenda =  deudor.IdComprobanteAddenda;
                factura.ComprobanteFiscal.IdDestino = deudor.IdComprobanteDestino;
                factura.ComprobanteFiscal.NumeroProveedor = deudor.NumProveedor;
                factura.ComprobanteFiscal.GLNSeller = deudor.GLNComprador;
                factura.ComprobanteFiscal.GLNBuyer = deudor.GLN;
                factura.ComprobanteFiscal.GLNStore = deudor.GLNTienda;
                factura.ComprobanteFiscal.NombreLugarEntrega = deudor.Nombre;
                factura.ComprobanteFiscal.DiasCredito = deudor.DiasCredito;
                // IdDocumento and FechaDocumento identify only the first cuenta por cobrar, even
                // when the factura covers several.
                factura.ComprobanteFiscal.IdDocumento = factura.Details.First().CuentaPorCobrar.Identity;
                factura.ComprobanteFiscal.FechaDocumento = factura.Details.First().CuentaPorCobrar.FechaSys;
                factura.ComprobanteFiscal.NumRemision = factura.Details.First().CuentaPorCobrar.NumRemision;
                factura.ComprobanteFiscal.OrdenCompra = factura.Details.First().CuentaPorCobrar.OrdenCompra;
                factura.ComprobanteFiscal.FechaOrdenCompra = factura.Details.First().CuentaPorCobrar.FechaOrdenCompra;
                factura.ComprobanteFiscal.FechaRemision = factura.Details.First().CuentaPorCobrar.FechaRemision;
                factura.ComprobanteFiscal.FechaEntrega = factura.Details.First().CuentaPorCobrar.FechaEntrega;
                // From here on, IdSucursal comes from the first cuenta por cobrar.
                // GetLugarExpedicion later reads this value.
                factura.IdSucursal = factura.Details.First().CuentaPorCobrar.IdSucursal;
                factura.ComprobanteFiscal.IdEmpresa = factura.IdEmpresa;
                factura.ComprobanteFiscal.IdSucursal = factura.IdSucursal;
                factura.ComprobanteFiscal.Referencia = factura.Referencia;
                ContribuyenteService contribuyenteService = new ContribuyenteService(this.SessionID, this.Connection, this.Transaction);
                bool esValido = contribuyenteService.IsContribuyenteValidoRFC(deudor.IdContribuyente);
                // Falls back to the generic receptor when the deudor has no contribuyente
                // (IdContribuyente 0), is not facturable, or its contribuyente fails the RFC
                // check. The real contribuyente is invoiced only when all three checks pass. The
                // fallback never generates an addenda, even if the deudor has one configured.
                if (deudor.IdContribuyente == 0 || !deudor.Facturable || !esValido)
                {
                    // The generic receptor uses a fixed RFC, "PUBLICO EN GENERAL - " plus the
                    // deudor's Identity as name, and UsoCFDI "G01". IdContribuyente still takes
                    // the deudor's value, which may be 0.
                    factura.ComprobanteFiscal.Receptor.RFC = "XAXX010101000";
                    factura.ComprobanteFiscal.Receptor.Nombre = "PUBLICO EN GENERAL - " + deudor.Identity;
                    factura.ComprobanteFiscal.Receptor.UsoCFDI = "G01";
					factura.ComprobanteFiscal.IdContribuyente = deudor.IdContribuyente;
                }
                else
                {
                    factura.ComprobanteFiscal.Receptor.RFC = deudor.Contribuyente.RFC;
                    // "CONTRIBUYENTE" and any unrecognised setting use the contribuyente's
                    // RazonSocial. Only "DEUDOR" uses the deudor's own Nombre; for example, an
                    // empty setting still gives the RazonSocial.
                    if (deudor.RazonSocialComprobante.RazonSocial == "CONTRIBUYENTE")
                        factura.ComprobanteFiscal.Receptor.Nombre = deudor.Contribuyente.RazonSocial;
                    else if (deudor.RazonSocialComprobante.RazonSocial == "DEUDOR")
                        factura.ComprobanteFiscal.Receptor.Nombre = deudor.Nombre;
                    else
                        factura.ComprobanteFiscal.Receptor.Nombre = deudor.Contribuyente.RazonSocial;
                    factura.ComprobanteFiscal.Receptor.UsoCFDI = deudor.Contribuyente.ClaveUsoCFDI;
                    factura.ComprobanteFiscal.IdContribuyente = deudor.IdContribuyente;
                    // "CONTRIBUYENTE" takes the address of the deudor's own contribuyente from
                    // cache. "GRUPO_DEUDOR" takes that of the group's contribuyente, but only when
                    // a group with IdContribuyente above 0 exists. Every other case, including a
                    // null DomicilioComprobante, falls back to the deudor's address. Each branch
                    // starts from a new DomicilioInfo, so no earlier field is carried over.
                    if (deudor.DomicilioComprobante != null && deudor.DomicilioComprobante.DomicilioSucursal == "CONTRIBUYENTE" && deudor.IdContribuyente > 0)
                    {
                        Contabilidad.ContribuyenteInfo contr = contribuyenteService.GetDetailFromCache(deudor.IdContribuyente);
                        factura.ComprobanteFiscal.Receptor.Domicilio = new ComprobanteFiscal.DomicilioInfo();
                        factura.ComprobanteFiscal.Receptor.Domicilio.Calle = contr.Domicilio.Calle;
                        factura.ComprobanteFiscal.Receptor.Domicilio.NumeroExterior = contr.Domicilio.NumeroExterior;
                        factura.ComprobanteFiscal.Receptor.Domicilio.NumeroInterior = contr.Domicilio.NumeroInterior;
                        factura.ComprobanteFiscal.Receptor.Domicilio.Colonia = contr.Domicilio.Colonia;
                        factura.ComprobanteFiscal.Receptor.Domicilio.CodigoPostal = contr.Domicilio.CodigoPostal;
                        factura.ComprobanteFiscal.Receptor.Domicilio.IdPoblacion = contr.Domicilio.IdPoblacion;
                    }
                    else if (deudor.DomicilioComprobante != null && deudor.DomicilioComprobante.DomicilioSucursal == "GRUPO_DEUDOR"
                        && deudor.GrupoDeudor != null && deudor.GrupoDeudor.IdContribuyente > 0)
                    {
                        Contabilidad.ContribuyenteInfo contr = contribuyenteService.GetDetailFromCache(deudor.GrupoDeudor.IdContribuyente);
                        factura.ComprobanteFiscal.Receptor.Domicilio = new ComprobanteFiscal.DomicilioInfo();
                        factura.ComprobanteFiscal.Receptor.Domicilio.Calle = contr.Domicilio.Calle;
                        factura.ComprobanteFiscal.Receptor.Domicilio.NumeroExterior = contr.Domicilio.NumeroExterior;
                        factura.ComprobanteFiscal.Receptor.Domicilio.NumeroInterior = contr.Domicilio.NumeroInterior;
                        factura.ComprobanteFiscal.Receptor.Domicilio.Colonia = contr.Domicilio.Colonia;
                        factura.ComprobanteFiscal.Receptor.Domicilio.CodigoPostal = contr.Domicilio.CodigoPostal;
                        factura.ComprobanteFiscal.Receptor.Domicilio.IdPoblacion = contr.Domicilio.IdPoblacion;
                    }
                    else
                    {
                        factura.ComprobanteFiscal.Receptor.Domicilio = new ComprobanteFiscal.DomicilioInfo();
                        factura.ComprobanteFiscal.Receptor.Domicilio.Calle = deudor.Domicilio.Calle;
                        factura.ComprobanteFiscal.Receptor.Domicilio.NumeroExterior = deudor.Domicilio.NumeroExterior;
                        factura.ComprobanteFiscal.Receptor.Domicilio.NumeroInterior = deudor.Domicilio.NumeroInterior;
                        factura.ComprobanteFiscal.Receptor.Domicilio.Colonia = deudor.Domicilio.Colonia;
                        factura.ComprobanteFiscal.Receptor.Domicilio.CodigoPostal = deudor.Domicilio.CodigoPostal;
                        factura.ComprobanteFiscal.Receptor.Domicilio.IdPoblacion = deudor.Domicilio.IdPoblacion;
                    }

                    // GenerarAdenda runs only for real contribuyentes whose deudor has an
                    // IdComprobanteAddenda above 0. Besides the addenda, it also fills the emisor
                    // and delivery addresses.
                    if (deudor.IdComprobanteAddenda > 0)
                    {
                        GenerarAdenda(factura, deudor, empresa);
                    }
                }
                // GetFormaPago needs the deudor, because its fallback branch compares the deudor's
                // contribuyente RFC. It may also load the cobranza of the largest cuenta por
                // cobrar.
                factura.ComprobanteFiscal.FormaPago = GetFormaPago(factura, deudor);

                // A deudor-level MetodoPago wins. Otherwise FormaPago "99" gives "PPD" and any
                // other code gives "PUE"; for example, a cobranza with no payment lines and Total
                // 0 yields FormaPago "01" and therefore "PUE".
                if (deudor.MetodoPago.Length > 0)
                    factura.ComprobanteFiscal.MetodoPago = deudor.MetodoPago;
                else
                    factura.ComprobanteFiscal.MetodoPago = factura.ComprobanteFiscal.FormaPago == "99" ? "PPD" : "PUE";

                factura.ComprobanteFiscal.Divisa = factura.Details.First().CuentaPorCobrar.Divisa;
                // TipoCambio is set only for currencies other than MXN and XXX. It is rounded to
                // the currency's Decimales with midpoints away from zero, so 19.875 with 2
                // decimals becomes 19.88. For MXN or XXX, TipoCambio keeps whatever value the
                // comprobante already held.
                if (factura.ComprobanteFiscal.Divisa.Code != "MXN" && factura.ComprobanteFiscal.Divisa.Code != "XXX")
                {
                    factura.ComprobanteFiscal.TipoCambio = Math.Round(factura.Details.First().CuentaPorCobrar.TipoCambio, factura.ComprobanteFiscal.Divisa.Decimales, MidpointRounding.AwayFromZero);
                }
                // "I" is the income comprobante type, fixed for every factura built here.
                factura.ComprobanteFiscal.TipoComprobante = "I";
                factura.ComprobanteFiscal.LugarExpedicion = GetLugarExpedicion(factura);

                string condicionesPago = factura.Details.First().CuentaPorCobrar.CondicionesPago;
                // Credito is true only when the first cuenta por cobrar's CondicionesPago is
                // exactly "C"; any other value, including an empty one, gives false.
                factura.ComprobanteFiscal.Credito = condicionesPago == "C";

                // Grouped invoicing merges lines by SAT key, unit and price and uses category
                // names as descriptions. Otherwise each distinct product, description and price
                // keeps its own concepto. Both methods append to ComprobanteFiscal.Details, which
                // must be complete before the tax roll-ups below read it.
                if (deudor.FacturacionCategorizada)
                {
                    this.GenerarConceptosAgrupados(factura, empresa, deudor);
                }
                else
                {
                    this.GenerarConceptos(factura, empresa, deudor);
                }

                // Document-level traslados group all concepto traslados by Impuesto, TipoFactor
                // and TasaOCuota and sum their Importe. Two conceptos with IVA "Tasa" 0.16 and
                // Importe 16.00 and 8.00 become one traslado of 24.00. Results are appended, so
                // the comprobante should start with empty tax lists, as it does after
                // RegenerarComprobante blanks it.
                var trasladosAgrupados = (from d in factura.ComprobanteFiscal.Details.SelectMany(d => d.Impuestos.Traslados, (d, i) => new { d, i })
                                          group d.i by new { d.i.Impuesto, d.i.TipoFactor, d.i.TasaOCuota } into g
                                          select new { g.Key.Impuesto, g.Key.TipoFactor, g.Key.TasaOCuota, Importe = g.Sum(x => x.Importe) });

                foreach (var g in trasladosAgrupados)
                {
                    ComprobanteFiscal.TrasladoInfo traslado = new ComprobanteFiscal.TrasladoInfo();
                    traslado.Impuesto = g.Impuesto;
                    traslado.TipoFactor = g.TipoFactor;
                    traslado.TasaOCuota = g.TasaOCuota;
                    traslado.Importe = g.Importe;
                    factura.ComprobanteFiscal.Impuestos.Traslados.Add(traslado);
                }

                // Retenciones group by Impuesto alone, so different rates of the same tax merge
                // into one line with the summed Importe.
                var retencionAgrupada = from d in factura.ComprobanteFiscal.Details.SelectMany(d => d.Impuestos.Retenciones, (d, i) => new { d, i })
                                        group d.i by new { d.i.Impuesto } into g
                                        select new { g.Key.Impuesto, Importe = g.Sum(x => x.Importe) };

                foreach (var g in retencionAgrupada)
                {
                    ComprobanteFiscal.RetencionInfo retencion = new ComprobanteFiscal.RetencionInfo();
                    retencion.Impuesto = g.Impuesto;
                    retencion.Importe = g.Importe;
                    factura.ComprobanteFiscal.Impuestos.Retenciones.Add(retencion);
                }

                // Local taxes are read from the cuentas por cobrar lines rather than from the
                // conceptos, because both concepto builders skip local taxes. Each line's Importe
                // is multiplied by its Cantidad and summed per tax name, rate and TipoAplicacion.
                // For example, 2.50 on 4 units plus 2.50 on 2 units at the same rate gives 15.00.
                var impuestosLocales = from d in factura.Details.SelectMany(f => f.CuentaPorCobrar.Details, (f, d) => new { f, d }).SelectMany(a => a.d.Impuestos, (a, i) => new { a, i })
                                where d.i.Impuesto.TipoImpuesto.Local == true
                            group new { Impuesto = d.i.Impuesto.Nombre, Importe = d.i.Importe * d.a.d.Cantidad, Tasa = d.i.TasaOCuota, d.i.TipoAplicacion, d.i.TipoFactor } by new { Impuesto = d.i.Impuesto.Nombre, Tasa = d.i.TasaOCuota, d.i.TipoAplicacion } into g
                            select new { g.Key.Impuesto, g.Key.Tasa, g.Key.TipoAplicacion, Importe = g.Sum(x => x.Importe) };

                // ImpuestosLocales is created only when at least one local tax exists. "T" groups
                // become local traslados and "R" groups local retenciones; any other
                // TipoAplicacion is dropped.
                if (impuestosLocales.Count() > 0)
                {
                    factura.ComprobanteFiscal.ImpuestosLocales = new ImpuestosLocalesInfo();
                    foreach (var g in impuestosLocales)
                    {
                        if (g.TipoAplicacion == "T")
                        {
                            ImpuestosLocalesInfo.TrasladoLocal trasladoLoc = new ImpuestosLocalesInfo.TrasladoLocal();
                            trasladoLoc.Impuesto = g.Impuesto;
                            trasladoLoc.Importe = g.Importe;
                            trasladoLoc.Tasa = g.Tasa;
                            factura.ComprobanteFiscal.ImpuestosLocales.Traslados.Add(trasladoLoc);
                        }
                        if (g.TipoAplicacion == "R")
                        {
                            ImpuestosLocalesInfo.RetencionLocal retencionLoc = new ImpuestosLocalesInfo.RetencionLocal();
                            retencionLoc.Impuesto = g.Impuesto;
                            retencionLoc.Importe = g.Importe;
                            retencionLoc.Tasa = g.Tasa;
                            factura.ComprobanteFiscal.ImpuestosLocales.Retenciones.Add(retencionLoc);
                        }
                    }
                }

                // The related UUIDs of every cuenta por cobrar are appended in detail order.
                // TipoRelacion holds a single value, so the last related item seen sets it for the
                // whole comprobante.
                foreach (FacturaDetail detalle in factura.Details)
                {
                    foreach (CuentaPorCobrarComprobanteRel item in detalle.CuentaPorCobrar.ComprobantesRelacionados)
                    {
                        ComprobanteFiscal.ComprobantesRelacionadosInfo comprobantes = new ComprobanteFiscal.ComprobantesRelacionadosInfo();
                        factura.ComprobanteFiscal.ComprobantesRelacionados.TipoRelacion = item.TipoRelacion;
                        factura.ComprobanteFiscal.ComprobantesRelacionados.Comprobantes.Add(item.UUID.ToString());
                    }
                }

                // Only the full path persists anything. ComprobanteFiscalService.Generar builds
                // the comprobante with the first cuenta's serie and fechaComprobante. Update then
                // saves the factura and raises if the factura already has an Identity.
                if (!SoloCalcular)
                {
                    ComprobanteFiscalService comprobanteService = new ComprobanteFiscalService(SessionID, Connection, Transaction);
                    factura.ComprobanteFiscal = comprobanteService.Generar(idSerieComprobante, factura.ComprobanteFiscal, fechaComprobante);
                    returnObject = this.Update(factura);
                }
                else
                {
                    // The calculate-only result is the same factura instance, with its comprobante
                    // filled and nothing written.
                    returnObject = factura;
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar el comprobante fiscal.", ex);
            }

            return returnObject;
        }

        /// <summary>
        /// Stamps by comprobante id without raising; failures are written to the event log and the
        /// caller continues.
        /// </summary>
        public void Timbrar(string IdComprobanteFiscal)
        {
            this.Timbrar(IdComprobanteFiscal, false);
        }

        /// <summary>
        /// Loads the comprobante and stamps it only when its UUID, once trimmed, is exactly empty.
        /// If the comprobante, its TimbreFiscal or the UUID is null, the null-conditional chain
        /// yields null, which differs from string.Empty, so the method returns without stamping. A
        /// comprobante whose UUID has any non-blank text also returns at once. With throwException
        /// false, any error is logged with the comprobante id and cadena original.
        /// </summary>
        public void Timbrar(string IdComprobanteFiscal, bool throwException)
        {
            ComprobanteFiscalInfo ComprobanteFiscal = null;
            try
            {
                ComprobanteFiscalService comprobanteService = new ComprobanteFiscalService(SessionID, Connection, Transaction);
                ComprobanteFiscal = comprobanteService.GetDetail(IdComprobanteFiscal);
                // For example, a UUID of "  " trims to "" and stamping proceeds, while a
                // 36-character UUID returns immediately.
                if (ComprobanteFiscal?.TimbreFiscal?.UUID?.Trim() != string.Empty) return;
                comprobanteService.Timbrar(ComprobanteFiscal);
            }
            catch (Exception ex)
            {
                // The null-conditional accesses keep the message buildable when GetDetail itself
                // threw and ComprobanteFiscal is still null.
                if (throwException)
                    throw new BusinessException("Problemas en Timbrando comprobante: " + ComprobanteFiscal?.Identity + ". Cadena original: " + ComprobanteFiscal?.CadenaOriginal, ex);
                else
                    EventLog.WriteEntry("Problemas en Timbrando comprobante: " + ComprobanteFiscal?.Identity + ". Cadena original: " + ComprobanteFiscal?.CadenaOriginal + "\r\n" + ex.ToString(), EventLogType.Error);
				//En el caso de que ocurra un error al timbrar, solo será escrito en el log, el proceso no se detiene, continuamos con la generación.
            }
        }

        /// <summary>
        /// Same as the overload taking an id, but for a comprobante already in memory; errors are
        /// logged, not thrown.
        /// </summary>
        public void Timbrar(ComprobanteFiscalInfo ComprobanteFiscal)
        {
            this.Timbrar(ComprobanteFiscal, false);
        }

        /// <summary>
        /// Applies the same skip rule as the id overload to an already loaded comprobante. A null
        /// comprobante, timbre or UUID, or a non-blank UUID, skips stamping. throwException chooses
        /// between raising a BusinessException and logging the error.
        /// </summary>
        public void Timbrar(ComprobanteFiscalInfo Comprobante, bool throwException)
        {
            try
            {
                if (Comprobante?.TimbreFiscal?.UUID?.Trim() != string.Empty) return;
                ComprobanteFiscalService comprobanteService = new ComprobanteFiscalService(SessionID, Connection, Transaction);
                comprobanteService.Timbrar(Comprobante);
            }
            catch (Exception ex)
            {
                if (throwException)
                    throw new BusinessException("Problemas en Timbrando comprobante: " + Comprobante.Identity + ". Cadena original: " + Comprobante.CadenaOriginal, ex);
                else
                    EventLog.WriteEntry("Problemas en Timbrando comprobante: " + Comprobante.Identity + ". Cadena original: " + Comprobante.CadenaOriginal + "\r\n" + ex.ToString(), EventLogType.Error);
                //En el caso de que ocurra un error al timbrar, solo será escrito en el log, el proceso no se detiene, continuamos con la generación.
            }

        }
    

        /// <summary>
        /// Rebuilds and re-embeds the addenda of an existing factura. Unlike Generar, it uses
        /// factura.IdDeudor as stored. It also takes the receptor street, numbers, colonia and
        /// postal code from the deudor's contribuyente instead of the deudor. After GenerarAdenda,
        /// IncrustrarAddenda and then RegenerarAdenda run on the comprobante in that order.
        /// </summary>
        public void RegenerarAdenda(FacturaInfo factura)
        {
            try
            {
                // Details are required because GenerarAdenda reads order, remission and delivery
                // data from the first cuenta por cobrar.
                if (factura.Details.Count == 0)
                    throw new BusinessException("La factura debe contener al menos una cuenta por cobrar.");

                Contabilidad.EmpresaInfo empresa = CargarEmpresa(factura);
                DeudorService deudorService = new DeudorService(this.SessionID, this.Connection, this.Transaction);
                DeudorInfo deudor = new DeudorInfo();
                deudorService.GetDetail(factura.IdDeudor, deudor, false);

                // The receptor address is rebuilt from scratch, so no field of the stored
                // comprobante address is kept; IdPoblacion is not copied.
                factura.ComprobanteFiscal.Receptor.Domicilio = new ComprobanteFiscal.DomicilioInfo();
                factura.ComprobanteFiscal.Receptor.Domicilio.Calle = deudor.Contribuyente.Domicilio.Calle;
                factura.ComprobanteFiscal.Receptor.Domicilio.NumeroExterior = deudor.Contribuyente.Domicilio.NumeroExterior;
                factura.ComprobanteFiscal.Receptor.Domicilio.NumeroInterior = deudor.Contribuyente.Domicilio.NumeroInterior;
                factura.ComprobanteFiscal.Receptor.Domicilio.Colonia = deudor.Contribuyente.Domicilio.Colonia;
                factura.ComprobanteFiscal.Receptor.Domicilio.CodigoPostal = deudor.Contribuyente.Domicilio.CodigoPostal;
                // Después de armar el domicilio del receptor: GenerarAdenda le agrega la población, el municipio, el estado y el país.
                GenerarAdenda(factura, deudor, empresa);

                ComprobanteFiscalService comprobanteService = new ComprobanteFiscalService(SessionID, Connection, Transaction);
                comprobanteService.IncrustrarAddenda(factura.ComprobanteFiscal);
                comprobanteService.RegenerarAdenda(factura.ComprobanteFiscal);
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
        /// Searches facturas through the database function Credit.fxFacturasSearch with branch,
        /// keyword, deudor and deudor-group filters. Each row is mapped to a FacturaItem by
        /// DataTableUtils.ToList. The values go in as typed parameters exactly as passed, and the
        /// function decides what a 0 or empty filter means.
        /// </summary>
        public List<FacturaItem> SearchFacturas(int idBranch, string keyword, int idDeudor, int idGrupoDeudor)
        {
            List<FacturaItem> collection = null;

            try
            {
                FunctionSQL mySqlF = new FunctionSQL("Credit", "fxFacturasSearch", this.Connection, this.Transaction);
                mySqlF.Parameters.Add("@IdBranch", DbType.Int32).Value = idBranch;
                mySqlF.Parameters.Add("@Keyword", DbType.String).Value = keyword;
                mySqlF.Parameters.Add("@IdDeudor", DbType.Int32).Value = idDeudor;
                mySqlF.Parameters.Add("@IdGrupoDeudor", DbType.Int32).Value = idGrupoDeudor;
                DataTable table = new DataTable();
                mySqlF.Fill(table);
                collection = DataTableUtils.ToList<FacturaItem>(table);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al buscar las facturas.", ex);
            }

            return collection;
        }


        #region Conceptos

        /// <summary>
        /// Builds one concepto per distinct product line. Lines of all cuentas por cobrar are
        /// pooled and grouped by concept code, SAT key, unit (id, name, fiscal code, factor),
        /// description, unit price and GTIN, so the same product at two prices gives two conceptos.
        /// Lines whose IdConcepto equals the Credito empresa's rounding concept are left out. When
        /// that id is 0, every line is kept.
        /// </summary>
        private void GenerarConceptos(FacturaInfo factura, Contabilidad.EmpresaInfo empresa, DeudorInfo deudor)
        {
            EmpresaService empresaService = new EmpresaService(this.SessionID, this.Connection, this.Transaction);
            // This is the Credito EmpresaInfo, a different type from the Contabilidad.EmpresaInfo
            // parameter, looked up with the same Identity. It is used only for the
            // rounding-concept id.
            EmpresaInfo EmpresaCredito = empresaService.GetDetailFromCache(empresa.Identity);

            var operaciones = from a in factura.Details.SelectMany(
                            f => f.CuentaPorCobrar.Details, (f, d) => new { f, d })
                              where a.d.IdConcepto != EmpresaCredito.IdConceptoItemRedondeoComprobante || EmpresaCredito.IdConceptoItemRedondeoComprobante == 0
                              group a.d by new
                              {
                                  a.d.CodigoConcepto, a.d.ClaveProductoServicio,
                                  a.d.IdUnidadMedida, 
                                  a.d.UnidadMedida.Nombre, a.d.UnidadMedida.CategoriaFiscal.Code,a.d.DescripcionConcepto,a.d.PrecioUnitario,
                                  a.d.GTIN ,a.d.UnidadMedida.Factor
                              } into g
                              select new
                              {
                                  Codigo = g.Key.CodigoConcepto,
                                  ClaveSAT = g.Key.ClaveProductoServicio,
                                  IdUnidadMedida = g.Key.IdUnidadMedida,
                                  UnidadMedida = g.Key.Nombre,
                                  ClaveUnidad = g.Key.Code,
                                  Descripcion = g.Key.DescripcionConcepto,
                                  PrecioUnitario = g.Key.PrecioUnitario,
                                  Details = g.ToList(),
                                  Cantidad = g.Sum(x => x.Cantidad),
                                  Descuento = g.Sum(x => Math.Round(x.Descuentos.Total * x.Cantidad, factura.ComprobanteFiscal.Divisa.Decimales)),
                                  g.Key.GTIN ,
                                  g.Key.Factor
                              };

            int decimales = factura.ComprobanteFiscal.Divisa != null ? factura.ComprobanteFiscal.Divisa.Decimales : 2;

            foreach (var o in operaciones)
            {
                ComprobanteFiscalDetail concepto = new ComprobanteFiscalDetail(factura.ComprobanteFiscal.Divisa);
                concepto.Codigo = o.Codigo;
                concepto.ClaveSAT = o.ClaveSAT;
                concepto.Descripcion = o.Descripcion;
                // Cantidad is the group's total, and ValorUnitario is the unit price shared by
                // every line in the group.
                concepto.Cantidad = o.Cantidad;
                concepto.ValorUnitario = o.PrecioUnitario;
                concepto.Descuento = o.Descuento;
                concepto.ClaveUnidadMedida = o.ClaveUnidad;
                concepto.UnidadMedida= o.UnidadMedida;
                concepto.GTIN = o.GTIN;
                concepto.FactorUnidad = o.Factor;
                
                // The group's federal taxes are merged by tax id, code, application, factor and
                // rate, summing each line's Base. Local taxes are excluded here because Generar
                // handles them separately.
                var impuestos = from d in o.Details.SelectMany(d => d.Impuestos, (d, i) => new { d, i })
                                where !d.i.Impuesto.TipoImpuesto.Local
                                group d.i by new { d.i.IdImpuesto ,d.i.Impuesto.TipoImpuesto.Codigo, d.i.TipoAplicacion, d.i.TipoFactor, d.i.TasaOCuota } into g
                                select new {g.Key.IdImpuesto, Impuesto = g.Key.Codigo, g.Key.TipoFactor, g.Key.TipoAplicacion, g.Key.TasaOCuota, Base = g.Sum(x => x.Base) };

                foreach (var i in impuestos)
                {
                    if (i.TipoAplicacion == "T")
                    {
                        // When the deudor does not want IEPS broken out, the IEPS is folded into
                        // the unit price instead of becoming a traslado. A rate of 0.08 on a Base
                        // of 50.00 raises ValorUnitario by 4.00, and that IEPS no longer appears
                        // in the concepto's taxes.
                        if (i.Impuesto == "003" /*IEPS*/ && !deudor.DesgloseIEPS)
                        {
                            concepto.ValorUnitario += i.TasaOCuota * i.Base;
                        }
                        else
                        {
                            ComprobanteFiscal.TrasladoConceptoInfo t = new ComprobanteFiscal.TrasladoConceptoInfo(factura.ComprobanteFiscal.Divisa, concepto);
                            t.IdImpuesto = i.IdImpuesto;
                            // Base is the summed Base times the group's total Cantidad; a single
                            // line with Base 50.00 and Cantidad 4 gives 200.00. Traslados with
                            // Base 0 or less are not added, while retenciones below are always
                            // added.
                            t.Base = i.Base * o.Cantidad;
                            t.Impuesto = i.Impuesto;
                            // ConvertirFactor throws for any factor other than "C", "T" or "E",
                            // which aborts the whole Generar call.
                            t.TipoFactor = ConvertirFactor(i.TipoFactor);
                            t.TasaOCuota = i.TasaOCuota;
                            if (i.Base > 0) concepto.Impuestos.Traslados.Add(t);
                        }
                    }
                    else
                    {
                        ComprobanteFiscal.RetencionConceptoInfo r = new ComprobanteFiscal.RetencionConceptoInfo(factura.ComprobanteFiscal.Divisa, concepto);
                        r.IdImpuesto = i.IdImpuesto;
                        r.Base = i.Base * o.Cantidad;
                        r.Impuesto = i.Impuesto;
                        r.TipoFactor = ConvertirFactor(i.TipoFactor);
                        r.TasaOCuota = i.TasaOCuota;
                        concepto.Impuestos.Retenciones.Add(r);
                    }
                }

                concepto.SetAdded();
                factura.ComprobanteFiscal.Details.Add(concepto);
            }
        }

        /// <summary>
        /// Grouped variant used when the deudor has FacturacionCategorizada. Lines are grouped only
        /// by SAT key, unit and unit price, so different products sharing those values merge into
        /// one concepto. Code and description come from the SAT key, GTIN is empty and FactorUnidad
        /// is 0. Unlike GenerarConceptos, it does not exclude the rounding concept and keeps
        /// traslados even when their Base is 0.
        /// </summary>
        private void GenerarConceptosAgrupados(FacturaInfo factura, Contabilidad.EmpresaInfo empresa, DeudorInfo deudor)
        {
            var operaciones = from a in factura.Details.SelectMany(
                              f => f.CuentaPorCobrar.Details, (f, d) => new { f, d })
                              group a.d by new
                              {
                                  a.d.ClaveProductoServicio,
                                  a.d.IdUnidadMedida,
                                  a.d.UnidadMedida.Nombre, a.d.UnidadMedida.CategoriaFiscal.Code,a.d.PrecioUnitario
                              } into g
                              select new
                              {
                                  ClaveSAT = g.Key.ClaveProductoServicio,
                                  IdUnidadMedida = g.Key.IdUnidadMedida,
                                  UnidadMedida = g.Key.Nombre,
                                  ClaveUnidad = g.Key.Code,
                                  PrecioUnitario = g.Key.PrecioUnitario,
                                  Details = g.ToList(),
                                  Cantidad = g.Sum(x => x.Cantidad),
                                  Descuento = g.Sum(x => Math.Round(x.Descuentos.Total * x.Cantidad, factura.ComprobanteFiscal.Divisa.Decimales))
                              };

            foreach (var o in operaciones)
            {
                ComprobanteFiscalDetail concepto = new ComprobanteFiscalDetail(factura.ComprobanteFiscal.Divisa);
                concepto.Codigo = o.ClaveSAT;
                concepto.ClaveSAT = o.ClaveSAT;
                // The description is the Nombre of the CategoriaArticulos found by the SAT key,
                // passed with id 0. A new service and lookup are made for every concepto.
                CategoriaArticulosService categoriaArticulosSer = new CategoriaArticulosService(SessionID, Connection, Transaction);
                CategoriaArticulosInfo categoriaArticulo = new CategoriaArticulosInfo();
                categoriaArticulosSer.GetDetail(0,o.ClaveSAT, categoriaArticulo,false);
                concepto.Descripcion =categoriaArticulo.Nombre;
                concepto.Cantidad = o.Cantidad;
                concepto.ValorUnitario = o.PrecioUnitario;
                concepto.Descuento = o.Descuento;
                concepto.ClaveUnidadMedida = o.ClaveUnidad;
                concepto.UnidadMedida= o.UnidadMedida;
                concepto.GTIN = string.Empty;
                concepto.FactorUnidad = 0;
                var impuestos = from d in o.Details.SelectMany(d => d.Impuestos, (d, i) => new { d, i })
                                where !d.i.Impuesto.TipoImpuesto.Local
                                group d.i by new { d.i.IdImpuesto, d.i.Impuesto.TipoImpuesto.Codigo, d.i.TipoAplicacion, d.i.TipoFactor, d.i.TasaOCuota } into g
                                select new { g.Key.IdImpuesto, Impuesto = g.Key.Codigo, g.Key.TipoFactor, g.Key.TipoAplicacion, g.Key.TasaOCuota, Base = g.Sum(x => x.Base) };

                foreach (var i in impuestos)
                {
                    if (i.TipoAplicacion == "T")
                    {
                        // This is the same IEPS fold as in GenerarConceptos: the rate times the
                        // summed Base is added to the unit price.
                        if (i.Impuesto == "003" /*IEPS*/ && !deudor.DesgloseIEPS)
                        {
                            concepto.ValorUnitario += i.TasaOCuota * i.Base;
                        }
                        else
                        {
                            ComprobanteFiscal.TrasladoConceptoInfo t = new ComprobanteFiscal.TrasladoConceptoInfo(factura.ComprobanteFiscal.Divisa, concepto);
                            t.IdImpuesto = i.IdImpuesto;
                            // As in GenerarConceptos, the summed Base is multiplied by the group's
                            // total Cantidad.
                            t.Base = i.Base * o.Cantidad;
                            t.Impuesto = i.Impuesto;
                            t.TipoFactor = ConvertirFactor(i.TipoFactor);
                            t.TasaOCuota = i.TasaOCuota;
                            concepto.Impuestos.Traslados.Add(t);
                        }
                    }
                    else
                    {
                        ComprobanteFiscal.RetencionConceptoInfo r = new ComprobanteFiscal.RetencionConceptoInfo(factura.ComprobanteFiscal.Divisa, concepto);
                        r.IdImpuesto = i.IdImpuesto;
                        r.Base = i.Base * o.Cantidad;
                        r.Impuesto = i.Impuesto;
                        r.TipoFactor = ConvertirFactor(i.TipoFactor);
                        r.TasaOCuota = i.TasaOCuota;
                        concepto.Impuestos.Retenciones.Add(r);
                    }
                }

                concepto.SetAdded();
                factura.ComprobanteFiscal.Details.Add(concepto);
            }
        }

        /// <summary>
        /// Fills everything an addenda needs: the notification email; full receptor, emisor and
        /// delivery addresses; order and remission data; and the Addenda object for the deudor's
        /// addenda code. It is called from Generar for real contribuyentes with an addenda, and
        /// from RegenerarAdenda.
        /// </summary>
        private void GenerarAdenda(FacturaInfo factura, DeudorInfo deudor, Contabilidad.EmpresaInfo empresa)
        {
            // The email comes from one of two configuration sections, chosen by whether the emisor
            // RFC equals this exact value. Emisor.RFC must already be set: Generar sets it from
            // the empresa, while in RegenerarAdenda it is whatever the stored comprobante holds.
            if (factura.ComprobanteFiscal.Emisor.RFC == "RIN021119NA4")
            {
                factura.ComprobanteFiscal.AddendaEmail = Configuration.GetValue("Configuracion/Ventas/Facturacion/Refresquera", "CasaLeyAddendaMail");
            }
            else
            {
                factura.ComprobanteFiscal.AddendaEmail = Configuration.GetValue("Configuracion/Ventas/Facturacion/Embotelladora", "CasaLeyAddendaMail");
            }

            // The receptor address is completed only when the contribuyente has an IdPoblacion
            // above 0. GetDetail fills the contribuyente's Poblacion object in place. Each part
            // (locality, municipality, state and country names and codes) overwrites the receptor
            // field only when it is non-empty, and the street part set by the caller is kept.
            if (deudor.Contribuyente.Domicilio.IdPoblacion > 0)
            {
                PoblacionService poblacionService = new PoblacionService(this.SessionID, this.Connection, this.Transaction);
                poblacionService.GetDetail(deudor.Contribuyente.Domicilio.IdPoblacion, deudor.Contribuyente.Domicilio.Poblacion, true);   

                if (factura.ComprobanteFiscal.Receptor.Domicilio == null) factura.ComprobanteFiscal.Receptor.Domicilio = new ComprobanteFiscal.DomicilioInfo();
                if (deudor.Contribuyente.Domicilio.Poblacion.Nombre != string.Empty) factura.ComprobanteFiscal.Receptor.Domicilio.Localidad = deudor.Contribuyente.Domicilio.Poblacion.Nombre;
                if (deudor.Contribuyente.Domicilio.Poblacion.Municipio.Nombre != string.Empty) factura.ComprobanteFiscal.Receptor.Domicilio.Municipio = deudor.Contribuyente.Domicilio.Poblacion.Municipio.Nombre;
                if (deudor.Contribuyente.Domicilio.Poblacion.Municipio.Estado.Nombre != string.Empty) factura.ComprobanteFiscal.Receptor.Domicilio.Estado = deudor.Contribuyente.Domicilio.Poblacion.Municipio.Estado.Nombre;
                if (deudor.Contribuyente.Domicilio.Poblacion.Municipio.Estado.Code != string.Empty) factura.ComprobanteFiscal.Receptor.Domicilio.CodigoEstado = deudor.Contribuyente.Domicilio.Poblacion.Municipio.Estado.Code;
                if (deudor.Contribuyente.Domicilio.Poblacion.Municipio.Estado.Pais.Nombre != string.Empty) factura.ComprobanteFiscal.Receptor.Domicilio.Pais = deudor.Contribuyente.Domicilio.Poblacion.Municipio.Estado.Pais.Nombre;
                if (deudor.Contribuyente.Domicilio.Poblacion.Municipio.Estado.Pais.Code != string.Empty) factura.ComprobanteFiscal.Receptor.Domicilio.CodigoPais = deudor.Contribuyente.Domicilio.Poblacion.Municipio.Estado.Pais.Code;
            }

            // The emisor address is always rebuilt from the empresa's contribuyente and then
            // completed from its poblacion, using the same non-empty rule as the receptor.
            factura.ComprobanteFiscal.Emisor.Domicilio = new ComprobanteFiscal.DomicilioInfo();
            factura.ComprobanteFiscal.Emisor.Domicilio.Calle = empresa.Contribuyente.Domicilio.Calle;
            factura.ComprobanteFiscal.Emisor.Domicilio.NumeroExterior = empresa.Contribuyente.Domicilio.NumeroExterior;
            factura.ComprobanteFiscal.Emisor.Domicilio.NumeroInterior = empresa.Contribuyente.Domicilio.NumeroInterior;
            factura.ComprobanteFiscal.Emisor.Domicilio.Colonia = empresa.Contribuyente.Domicilio.Colonia;
            factura.ComprobanteFiscal.Emisor.Domicilio.CodigoPostal = empresa.Contribuyente.Domicilio.CodigoPostal;

            if (empresa.Contribuyente.Domicilio.IdPoblacion > 0)
            {
                PoblacionService poblacionService = new PoblacionService(this.SessionID, this.Connection, this.Transaction);
                poblacionService.GetDetail(empresa.Contribuyente.Domicilio.IdPoblacion, empresa.Contribuyente.Domicilio.Poblacion, true);
                if (empresa.Contribuyente.Domicilio.Poblacion.Nombre != string.Empty) factura.ComprobanteFiscal.Emisor.Domicilio.Localidad = empresa.Contribuyente.Domicilio.Poblacion.Nombre;
                if (empresa.Contribuyente.Domicilio.Poblacion.Municipio.Nombre != string.Empty) factura.ComprobanteFiscal.Emisor.Domicilio.Municipio = empresa.Contribuyente.Domicilio.Poblacion.Municipio.Nombre;
                if (empresa.Contribuyente.Domicilio.Poblacion.Municipio.Estado.Nombre != string.Empty) factura.ComprobanteFiscal.Emisor.Domicilio.Estado = empresa.Contribuyente.Domicilio.Poblacion.Municipio.Estado.Nombre;
                if (empresa.Contribuyente.Domicilio.Poblacion.Municipio.Estado.Code != string.Empty) factura.ComprobanteFiscal.Emisor.Domicilio.CodigoEstado = empresa.Contribuyente.Domicilio.Poblacion.Municipio.Estado.Code;
                if (empresa.Contribuyente.Domicilio.Poblacion.Municipio.Estado.Pais.Nombre != string.Empty) factura.ComprobanteFiscal.Emisor.Domicilio.Pais = empresa.Contribuyente.Domicilio.Poblacion.Municipio.Estado.Pais.Nombre;
                if (empresa.Contribuyente.Domicilio.Poblacion.Municipio.Estado.Pais.Code != string.Empty) factura.ComprobanteFiscal.Emisor.Domicilio.CodigoPais = empresa.Contribuyente.Domicilio.Poblacion.Municipio.Estado.Pais.Code;
            }

            // The delivery address comes from the deudor's own address. Its poblacion is looked up
            // without checking IdPoblacion, and names and codes are copied as returned, empty or
            // not. Unlike the other two addresses, no country code is set.
            factura.ComprobanteFiscal.DomicilioEntrega = new ComprobanteFiscal.DomicilioInfo();
            factura.ComprobanteFiscal.DomicilioEntrega.Calle = deudor.Domicilio.Calle;
            factura.ComprobanteFiscal.DomicilioEntrega.NumeroExterior = deudor.Domicilio.NumeroExterior;
            factura.ComprobanteFiscal.DomicilioEntrega.NumeroInterior = deudor.Domicilio.NumeroInterior;
            factura.ComprobanteFiscal.DomicilioEntrega.Colonia = deudor.Domicilio.Colonia;

            PoblacionService pobService = new PoblacionService(this.SessionID, this.Connection, this.Transaction);
            PoblacionInfo poblacion = pobService.Create();
            pobService.GetDetail(deudor.Domicilio.IdPoblacion, poblacion, true);

            factura.ComprobanteFiscal.DomicilioEntrega.Localidad = poblacion.Nombre;
            factura.ComprobanteFiscal.DomicilioEntrega.Municipio = poblacion.Municipio.Nombre;
            factura.ComprobanteFiscal.DomicilioEntrega.Estado = poblacion.Municipio.Estado.Nombre;
            factura.ComprobanteFiscal.DomicilioEntrega.CodigoEstado = poblacion.Municipio.Estado.Code;
            factura.ComprobanteFiscal.DomicilioEntrega.Pais = poblacion.Municipio.Estado.Pais.Nombre;
            factura.ComprobanteFiscal.DomicilioEntrega.CodigoPostal = deudor.Domicilio.CodigoPostal;

            // Generar copies these same values too. They are repeated here because RegenerarAdenda
            // reaches this method without passing through Generar.
            factura.ComprobanteFiscal.OrdenCompra = factura.Details.First().CuentaPorCobrar.OrdenCompra;
            factura.ComprobanteFiscal.FechaOrdenCompra = factura.Details.First().CuentaPorCobrar.FechaOrdenCompra;
            factura.ComprobanteFiscal.FechaRemision = factura.Details.First().CuentaPorCobrar.FechaRemision;
            factura.ComprobanteFiscal.FechaEntrega = factura.Details.First().CuentaPorCobrar.FechaEntrega;
            factura.ComprobanteFiscal.GLNSeller = deudor.GLNComprador;
            factura.ComprobanteFiscal.GLNBuyer = deudor.GLN;
            factura.ComprobanteFiscal.GLNStore = deudor.GLNTienda;
            factura.ComprobanteFiscal.NumRemision = factura.Details.First().CuentaPorCobrar.NumRemision;
            factura.ComprobanteFiscal.IdAddenda = deudor.IdComprobanteAddenda;
            factura.ComprobanteFiscal.IdDestino = deudor.IdComprobanteDestino;
            factura.ComprobanteFiscal.NumeroProveedor = deudor.NumProveedor;
            factura.ComprobanteFiscal.NombreLugarEntrega = deudor.Nombre;

            factura.ComprobanteFiscal.DiasCredito = deudor.DiasCredito;

            AddendaService addendaService = new AddendaService(this.SessionID, this.Connection, this.Transaction);
            AddendaInfo addenda = addendaService.Create();
            addendaService.GetDetail(deudor.IdComprobanteAddenda, addenda, true);

            // The addenda code picks the addenda model. An unrecognised code leaves
            // ComprobanteFiscal.Addenda as it was.
            switch (addenda.Code)
            {
                case "WALMART":
                    factura.ComprobanteFiscal.Addenda = new AddendaWalMartInfo();
                    break;
                case "DALVOLIO":
                    factura.ComprobanteFiscal.Addenda = new AddendaDalvolioInfo();
                    break;
                case "OXXO":
                    factura.ComprobanteFiscal.Addenda = new AddendaOxxoInfo();
                    break;
                case "AMECE":
                    factura.ComprobanteFiscal.Addenda = new AddendaAMECEInfo();
                    break;
                case "CASALEY":
                    factura.ComprobanteFiscal.Addenda = new AddendaCasaLeyInfo();
                    break;
            }
        }

        /// <summary>
        /// Maps the one-letter factor codes to the words the comprobante uses. Any other value,
        /// including an empty string, throws a BusinessException that names the value.
        /// </summary>
        private string ConvertirFactor(string factor)
        {
            if (factor == "C")
                return "Cuota";
            else if (factor == "T")
                return "Tasa";
            else if (factor == "E")
                return "Exento";
            else
                throw new BusinessException("Valor del tipo de factor no válido: " + factor.ToString());
        }

        #endregion

        /// <summary>
        /// Resolves the issuing company. A sucursal above 0 wins, and its company also overwrites
        /// factura.IdEmpresa. Otherwise an IdEmpresa above 0 is used; with neither, the factura is
        /// rejected. Both lookups go through the services' caches.
        /// </summary>
        private Contabilidad.EmpresaInfo CargarEmpresa(FacturaInfo factura)
        {
            Contabilidad.EmpresaService empresaService = new Contabilidad.EmpresaService(this.SessionID, this.Connection, this.Transaction);
            Contabilidad.EmpresaInfo empresa = null;

            if (factura.IdSucursal > 0)
            {
                SucursalService sucursalService = new SucursalService(this.SessionID, this.Connection, this.Transaction);
                SucursalInfo sucursal = sucursalService.GetDetailFromCache(factura.IdSucursal);
                empresa = empresaService.GetDetailFromCache(sucursal.IdCompany);
                factura.IdEmpresa = empresa.Identity;
            }
            else if (factura.IdEmpresa > 0)
            {
                empresa = empresaService.GetDetailFromCache(factura.IdEmpresa);
            }
            else
            {
                throw new BusinessException("No se estableció la empresa a la que pertenece la factura.");
            }

            return empresa;
        }

        /// <summary>
        /// The place of issue is a postal code. It comes from the sucursal's base address when
        /// IdSucursal is above 0, otherwise from the empresa contribuyente's address. Any failure
        /// is wrapped with a lugar de expedición message.
        /// </summary>
        private string GetLugarExpedicion(FacturaInfo factura)
        {
            try
            {
                if (factura.IdSucursal > 0)
                {
                    SucursalService sucursalService = new SucursalService(this.SessionID, this.Connection, this.Transaction);
                    SucursalInfo sucursal = sucursalService.GetDetailFromCache(factura.IdSucursal);
                    return sucursal.SucursalBase.Domicilio.CodigoPostal;
                }
                else
                {
                    Contabilidad.EmpresaService empresaService = new Contabilidad.EmpresaService(this.SessionID, this.Connection, this.Transaction);
                    Contabilidad.EmpresaInfo empresa = empresaService.GetDetailFromCache(factura.IdEmpresa);
                    return empresa.Contribuyente.Domicilio.CodigoPostal;
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al determinar el lugar de expedición", ex);
            }
        }

        /// <summary>
        /// FormaPago comes from the cuenta por cobrar with the highest Total; on equal totals the
        /// first in Details order wins, because OrderByDescending keeps the original order. If that
        /// cuenta has a cobranza, the cobranza decides. Otherwise the result is "99", except for
        /// one specific deudor RFC combined with IdEmpresa 6, which uses the deudor's IdFormaPago.
        /// </summary>
        private string GetFormaPago(FacturaInfo factura, DeudorInfo deudor)
        {
            try
            {
                var CuentaPagada = factura.Details.Select(d => d.CuentaPorCobrar)
                    .OrderByDescending(x => x.Total).First();

                if (CuentaPagada.IdCobranzaTit.Trim() != string.Empty)
                {
                    CobranzaService cobranzaService = new CobranzaService(SessionID, Connection, Transaction);
                    CobranzaInfo cobranza = cobranzaService.GetDetail(CuentaPagada.IdCobranzaTit);

                    // A cobranza with no payment lines and Total 0 gives "01". One with no lines
                    // and a nonzero Total is rejected.
                    if (cobranza.FormasPagosDetails.Count() == 0 && cobranza.Total == 0)
                        return "01";

                    if (cobranza.FormasPagosDetails.Count() == 0)
                        throw new BusinessException("No se ha establecido una forma de pago en la cobranza");
                    else
                        return cobranza.FormasPagosDetails.OrderByDescending(f => f.Monto).First().FormaPago.FormaPagoBase.Code;
                }
                else
                {
                    if (deudor.Contribuyente.RFC == "GAC650608AM5" && factura.IdEmpresa == 6)
                        return deudor.IdFormaPago < 10 ? "0" + deudor.IdFormaPago.ToString() : deudor.IdFormaPago.ToString();

                    return "99";
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al determinar la forma de pago con mayor importe.", ex);
            }
        }

        #region BaseImplementation

        /// <summary>
        /// Binds the service to the Credit schema, the Facturas and FacturasDet tables, the
        /// document key and the IdFactura column. Connection and transaction are stored so that
        /// every helper service created later joins them. The shorter overloads pass null for the
        /// transaction, or for both.
        /// </summary>
        public FacturaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Credit", "Facturas", "FacturasDet", "CREDIT_FACTURAS", "IdFactura", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public FacturaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {

        }

        public FacturaService(Guid sessionID) : this(sessionID, null)
        {
        }

        /// <summary>
        /// Used without a session, connection or transaction.
        /// </summary>
        internal FacturaService() : this(Guid.Empty)
        {
        }

        public override FacturaInfo Create()
        {
            return new FacturaInfo();
        }

        /// <summary>
        /// After the base maps the detail rows, each detail's CuentaPorCobrar is loaded by
        /// IdCuentaPorCobrarTit, one query per detail. Generar, GetFormaPago and UpdateDetail all
        /// read CuentaPorCobrar, so facturas read through this service rely on this step.
        /// </summary>
        protected override void MapDetails(FacturaInfo document, DataTable details)
        {
            base.MapDetails(document, details);
            CuentaPorCobrarService cxcService = new CuentaPorCobrarService(SessionID, Connection, Transaction);
            foreach (var detail in document.Details)
            {
                detail.CuentaPorCobrar = cxcService.GetDetail(detail.IdCuentaPorCobrarTit);
            }
        }

        /// <summary>
        /// Reads the header with the base call, loads the comprobante fiscal by the IdComprobante
        /// column, then copies the remaining header columns from DocInfo onto the factura. The
        /// direct casts require non-null values for FechaAfectacion, IdDeudor, FechaReferencia and
        /// IdEmpresa, since casting DBNull throws.
        /// </summary>
        public override FacturaInfo GetDetail(string documentId)
        {
            FacturaInfo doc = base.GetDetail(documentId);
            string idComprobante = DocInfo["IdComprobante"].ToString();
            ComprobanteFiscalService cfd = new ComprobanteFiscalService(SessionID, Connection, Transaction);
            doc.ComprobanteFiscal = cfd.GetDetail(idComprobante);

            doc.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
            doc.IdDeudor = (int)DocInfo["IdDeudor"];
            doc.IdCorte = DocInfo["IdCorte"].ToString();
            doc.Referencia = DocInfo["Referencia"].ToString();
            doc.FechaReferencia = (DateTime)DocInfo["FechaReferencia"];
            doc.IdEmpresa = (int)DocInfo["IdEmpresa"];

            return doc;
        }

        /// <summary>
        /// Only new facturas can be saved; any non-empty Identity is rejected, with the
        /// comprobante's serie and folio in the message. Otherwise the header fields, including the
        /// comprobante's Identity and FechaSys, are added to SPUpdate before the base update runs.
        /// The comprobante must therefore be generated first, as Generar does.
        /// </summary>
        public override FacturaInfo Update(FacturaInfo factura)
        {
            if (factura.Identity != string.Empty)
            {
                throw new BusinessException("No es posible realizar cambios a una factura que ya fue emitida. Factura: " + factura.ComprobanteFiscal.Serie + "-" + factura.ComprobanteFiscal.Folio.ToString());
            }
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = factura.FechaAfectacion;
            SPUpdate.Parameters.Add("@IdDeudor", DbType.Int32).Value = factura.IdDeudor;
            SPUpdate.Parameters.Add("@IdComprobante", DbType.String).Value = factura.ComprobanteFiscal.Identity;
            SPUpdate.Parameters.Add("@FechaComprobante", DbType.DateTime).Value = factura.ComprobanteFiscal.FechaSys;
            SPUpdate.Parameters.Add("@Referencia", DbType.String).Value = factura.Referencia;
            SPUpdate.Parameters.Add("@FechaReferencia", DbType.DateTime).Value = factura.FechaReferencia;
            SPUpdate.Parameters.Add("@IdEmpresa", DbType.Int32).Value = factura.IdEmpresa;
            return base.Update(factura);
        }

        public override FacturaDetail CreateDetail()
        {
            return new FacturaDetail();
        }

        /// <summary>
        /// Writes one detail row through Credit.FacturasDetUPD. It links the detail ID to the
        /// factura's Identity and date and to its cuenta por cobrar's Identity and date, so
        /// CuentaPorCobrar must be loaded.
        /// </summary>
        protected override void UpdateDetail(FacturaInfo document, FacturaDetail docDetail)
        {
            StoredProcedure spDetail = new StoredProcedure("Credit", "FacturasDetUPD", this.Connection, this.Transaction);
            spDetail.Parameters.Add("@Id", DbType.Int32).Value = docDetail.ID;
            spDetail.Parameters.Add("@IdFactura", DbType.String).Value = document.Identity;
            spDetail.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            spDetail.Parameters.Add("@IdCuentaPorCobrarTit", DbType.String).Value = docDetail.CuentaPorCobrar.Identity;
            spDetail.Parameters.Add("@FechaCuentaPorCobrar", DbType.DateTime).Value = docDetail.CuentaPorCobrar.FechaSys;
            spDetail.Execute();
        }

        #endregion

        protected override void ApplyActivity(FacturaInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            if (activity.Tag == "ACTION_TAG")
            {
            }
        }

        protected override void CancelActivity(FacturaInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "ACTION_TAG")
            {
            }
        }


    }
}
