/*
 * Turns a purchase reception into its follow-up records and renders it as a PDF. The follow-up
 * records are a warehouse entry, consumed order balances, budget use, a linked fiscal voucher and
 * an account payable. RecepcionService plugs into DocumentService through overrides: GetDetail and
 * MapDetails load the header, typed article or service lines and their taxes, and Update and
 * UpdateDetail write them back through stored procedures. ApplyActivity and CancelActivity
 * dispatch on the tags ENTRANCE and CXP to the public steps and their reversals. Every service and
 * procedure object is built on the same SessionID, Connection and Transaction, so they share
 * whatever transaction this service was constructed with.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Miratix.Business.Compras.Informes;
using Miratix.Business.Contabilidad;
using Miratix.Business.General;
using Miratix.Business.Inventario;
using Miratix.Business.RH;
using Miratix.Business.Tesoreria;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.General;
using Microsoft.Reporting.WebForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Miratix.Business.Compras
{
    /// <summary>
    /// Document service for receptions; at run time its details are RecepcionArticuloDetail or
    /// RecepcionServicioDetail instances, chosen by which item id is positive.
    /// </summary>
    public class RecepcionService : DocumentService<RecepcionInfo, RecepcionDetail>
    {        
        #region Descendientes
        
        /// <summary>
        /// Builds a reception from client JSON. The header comes from a plain ToObject. The detail
        /// list is then cleared and rebuilt from the raw "details" array so each line becomes its
        /// concrete subclass. A positive idArticulo gives an article line, otherwise a positive
        /// idServicio gives a service line, and a line with neither is dropped. Keys are read in
        /// camelCase because JObject indexing is case-sensitive, unlike MapDetails, which reads the
        /// PascalCase column names.
        /// </summary>
        public RecepcionInfo Deserialize(JObject recepcionJson)
        {            
            // This conversion sits outside the try, so a malformed header surfaces as the
            // serializer's own exception rather than the BusinessException below.
            var recepcion = recepcionJson.ToObject<RecepcionInfo>();
            
            try
            {
                recepcion.Details.Clear();
                // If "details" is missing the cast yields null and the loop throws; if it is not
                // an array the cast itself throws; both are wrapped below.
                var detailsJson = (JArray)recepcionJson["details"];

                foreach (JObject json in detailsJson)
                {
                    // Article takes precedence: a line carrying both a positive idArticulo and a
                    // positive idServicio is typed as an article.
                    if (json["idArticulo"] != null && (int)json["idArticulo"] > 0)
                    {
                        var detail = json.ToObject<RecepcionArticuloDetail>();
                        recepcion.Details.Add(detail);
                    }
                    else if (json["idServicio"] != null && (int)json["idServicio"] > 0)
                    {
                        var detail = json.ToObject<RecepcionServicioDetail>();
                        recepcion.Details.Add(detail);
                    }
                }
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al deserializar el documento de recepcion.", exception);
            }

            return recepcion;
        }

        /// <summary>
        /// Posts received goods to the warehouse. Quantities are first summed per order line and
        /// checked against that order line's remaining Saldo, and any excess throws before anything
        /// is written. Only when some article line has a positive quantity does it build, save and
        /// apply an EntradaInfo. It then links the entry to the reception through RecepcionEntrada
        /// and activates a reception still in BORRADOR. Otherwise it returns an empty, unsaved
        /// EntradaInfo.
        /// </summary>
        public EntradaInfo GenerarEntradaAlmacen(RecepcionInfo Recepcion)
        {
            var entrada = new EntradaInfo();
            var orden = new OrdenService(this.SessionID, this.Connection, this.Transaction).GetDetail(Recepcion.IdOrdenTit);

            // Grouping by IdOrdenDetRef checks several reception lines drawn from one order line
            // together: lines of 4 and 3 against a Saldo of 6 give Total 7 and fail, although each
            // alone fits. Service lines take part in this check too.
            var DetailsSumados = Recepcion.Details.GroupBy(x => x.IdOrdenDetRef).Select(x => new { Identity = x.Key, Total = x.Sum(y => y.Cantidad) }).ToList();

            foreach (var detailRecep in DetailsSumados)
            {
                var detailOrden = orden.Details.Find(detail => detail.ID == detailRecep.Identity);
                if (detailRecep.Total > detailOrden.Saldo)
                {
                    var detailInfo = "";

                    // The error text identifies the order line by its article or service code and
                    // name, followed by the received total and the balance.
                    if (detailOrden is OrdenDetailArticulo)
                    {
                        OrdenDetailArticulo detailArticulo = ((OrdenDetailArticulo)detailOrden);
                        detailInfo = detailArticulo.Articulo.Code + "-" + detailArticulo.Articulo.Nombre + detailRecep.Total + "/" + detailOrden.Saldo;
                    }
                    else
                    {
                        OrdenDetailServicio detailServicio = ((OrdenDetailServicio)detailOrden);
                        detailInfo = detailServicio.Servicio.Code + "-" + detailServicio.Servicio.Nombre + detailRecep.Total + "/" + detailOrden.Saldo;
                    }
                    throw new BusinessException("Se esta intentado recibir una cantidad mayor al saldo de la orden [" + detailInfo + "]");
                }
            }

            // Receptions with only service lines, or whose article lines all have zero quantity,
            // skip the warehouse and return the new empty entry.
            if (Recepcion.Details.Where(item => (item.IdArticulo > 0 && item.Cantidad > 0)).Count() > 0)
            {
                var conceptoService = new Inventario.ConceptoService(this.SessionID, this.Connection, this.Transaction);
                // The inventory concept is found by tag; without it an article reception cannot be
                // posted, and the else branch throws.
                var conceptoInfo = conceptoService.GetDetailByTag("PURCHASING_ENTRADA_COMPRA");

                if (conceptoInfo != null)
                {
                    var centroRecepcionService = new CentroRecepcionService(this.SessionID, this.Connection, this.Transaction);

                    var centroRecepcionInfo = new CentroRecepcionInfo();

                    // The centre is loaded into the passed object; its IdAlmacen decides which
                    // warehouse receives the goods.
                    centroRecepcionService.GetDetail(Recepcion.IdCentroRecepcion, centroRecepcionInfo, false);

                    // The header keeps a default FechaAfectacion and lot 0; lots travel on each
                    // entry line instead.
                    entrada.FechaAfectacion = default(DateTimeOffset);
                    entrada.IdAlmacen = centroRecepcionInfo.IdAlmacen;

                    entrada.IdConcepto = conceptoInfo.Identity;
                    entrada.IdLote = 0;

                    //Sumariza todo por articulo, stock, um y lote
                    var itemsAgrupados =
                       from RecepcionArticuloDetail d in Recepcion.Details.FindAll(d => d is RecepcionArticuloDetail)
                       group d by new
                       {
                           d.IdArticulo,
                           d.Articulo.IdArticuloStock,
                           d.IdUnidadMedida,
                           d.IdLote,
                           d.NumSerie,
                           d.FechaCaducidad,
                       } into g
                       select new { IdArticulo = g.Key.IdArticulo, IdArticuloStock = g.Key.IdArticuloStock, IdUnidadMedida = g.Key.IdUnidadMedida, IdLote = g.Key.IdLote, NumSerie = g.Key.NumSerie, FechaCaducidad = g.Key.FechaCaducidad, Detalles = g.ToList(), Cantidad = g.Sum(i => i.Cantidad), CostoUnitario = g.Sum(i => i.Cantidad) != 0 ? g.Sum(c => c.Cantidad * c.CostoUnitario) / g.Sum(i => i.Cantidad) : g.Average(c => c.CostoUnitario) } ;

                    // Each group becomes one entry line. Its CostoUnitario is the
                    // quantity-weighted average: 2 units at 10 and 3 at 20 give (20 + 60) / 5 =
                    // 16. When a group's quantities sum to 0, the plain average of unit costs is
                    // used, avoiding a division by zero. Every article line is grouped, zero
                    // quantities included, and lines differing in lot, serial or expiry stay
                    // separate.
                    foreach (var item in itemsAgrupados)
                    {
                        var detail = new EntradaDetail();

                        // Flags the line as new before the entry is saved, as the other generated
                        // details in this class are flagged.
                        detail.SetAdded();
                        detail.IdArticuloStock = item.IdArticuloStock;
                        detail.Cantidad = item.Cantidad;
                        detail.IdUnidadMedida = item.IdUnidadMedida;
                        detail.IdLote = item.IdLote;
                        detail.NumeroSerie = item.NumSerie;
                        detail.FechaCaducidad = item.FechaCaducidad;
                        detail.CostoUnitario = item.CostoUnitario;

                        entrada.Details.Add(detail);
                    }

                    if (entrada.Details.Count > 0)
                    {
                        var entradaService = new EntradaService(this.SessionID, this.Connection, this.Transaction);
                        // The entry is saved first so that Aplicar and the link procedure can use
                        // the identity returned by Update.
                        var entradaApply = entradaService.Update(entrada);
                        entradaService.Aplicar(entradaApply.Identity);

                        var spEntradaRecep = new StoredProcedure("Purchasing", "RecepcionEntrada", Connection, Transaction);
                        spEntradaRecep.Parameters.Add("@IdRecepcion", DbType.String).Value = Recepcion.Identity;
                        spEntradaRecep.Parameters.Add("@IdEntrada", DbType.String).Value = entradaApply.Identity;

                        spEntradaRecep.Execute();

                        // Only a draft reception is activated here; one already past BORRADOR
                        // keeps its status.
                        if (Recepcion.Status == DocumentStatus.BORRADOR)
                            this.Activate(Recepcion.Identity);
                    }
                }
                else
                {
                    throw new BusinessException("No se configuró el concepto de inventario para entradas por compra.");
                }
            }

            return entrada;
        }
        
        /// <summary>
        /// Undoes the warehouse entry linked to the reception, cancelling it and then deactivating
        /// it; a blank or whitespace IdEntrada skips both calls.
        /// </summary>
        public void CancelarEntradaAlmacen(RecepcionInfo Recepcion)
        {
            if (Recepcion.IdEntrada.Trim() != string.Empty)
            {
                var entradaService = new EntradaService(this.SessionID, this.Connection, this.Transaction);
                entradaService.Cancelar(Recepcion.IdEntrada);
                entradaService.Deactivate(Recepcion.IdEntrada);
            }
        }

        /// <summary>
        /// Consumes order balances with one RecepcionApplySaldosOC call per reception line, each on
        /// a fresh procedure object. Each call passes the order line reference, item ids,
        /// department and received quantity. It then records budget use for the same lines.
        /// SaldosCancelarOC is its mirror.
        /// </summary>
        public void SaldosAfectarOC(RecepcionInfo Recepcion)
        {
            Recepcion.Details.ForEach((detail) =>
            {
                var sp = new StoredProcedure("Purchasing", "RecepcionApplySaldosOC", this.Connection, this.Transaction);
                
                sp.Parameters.Add("@IdOrdenTit", DbType.String).Value = Recepcion.IdOrdenTit;
                sp.Parameters.Add("@FechaOrden", DbType.DateTime).Value = Recepcion.FechaOrden;
                sp.Parameters.Add("@IdOrdenDetRef", DbType.Int32).Value = detail.IdOrdenDetRef;
                sp.Parameters.Add("@IdArticulo", DbType.Int32).Value = detail.IdArticulo;
                sp.Parameters.Add("@IdServicio", DbType.Int32).Value = detail.IdServicio;
                sp.Parameters.Add("@IdDepartamento", DbType.Int32).Value = detail.IdDepartamento;
                sp.Parameters.Add("@Cantidad", DbType.Decimal).Value = detail.Cantidad;

                sp.Execute();
    
            });

            this.UtilizarApartadoPresupuesto(Recepcion);
        }
        
        /// <summary>
        /// Reverses SaldosAfectarOC with the same procedure and parameters but a negated quantity,
        /// so a line that consumed 5 units sends -5. It then releases the budget through the CNL
        /// variant.
        /// </summary>
        public void SaldosCancelarOC(RecepcionInfo Recepcion)
        {
            Recepcion.Details.ForEach((detail) =>
            {
                var sp = new StoredProcedure("Purchasing", "RecepcionApplySaldosOC", this.Connection, this.Transaction);

                sp.Parameters.Add("@IdOrdenTit", DbType.String).Value = Recepcion.IdOrdenTit;
                sp.Parameters.Add("@FechaOrden", DbType.DateTime).Value = Recepcion.FechaOrden;
                sp.Parameters.Add("@IdOrdenDetRef", DbType.Int32).Value = detail.IdOrdenDetRef;
                sp.Parameters.Add("@IdArticulo", DbType.Int32).Value = detail.IdArticulo;
                sp.Parameters.Add("@IdServicio", DbType.Int32).Value = detail.IdServicio;
                sp.Parameters.Add("@IdDepartamento", DbType.Int32).Value = detail.IdDepartamento;
                sp.Parameters.Add("@Cantidad", DbType.Decimal).Value = detail.Cantidad * -1;

                sp.Execute();

            });

            this.UtilizarApartadoPresupuestoCNL(Recepcion);
        }
        
        /// <summary>
        /// Links the reception's fiscal voucher to it. fxComprobanteReferenciaSEL returns the
        /// document already holding that voucher. A non-blank reference makes the call throw with
        /// that reference, so a voucher already referenced elsewhere is rejected before
        /// RecepcionComprobante runs.
        /// </summary>
        public void MarcarComprobante(RecepcionInfo Recepcion)
        {
            string Referencia = string.Empty;

            var fn = new FunctionSQL("Purchasing", "fxComprobanteReferenciaSEL", this.Connection, this.Transaction);
            fn.Parameters.Add("@IdComprobante", DbType.String).Value = Recepcion.IdComprobante;

            Referencia = fn.GetScalar().ToString();
            if (Referencia.Trim() != string.Empty)
                throw new BusinessException("El comprobante fiscal asociado a esta recepción ya se ha asociado al documento[" + Referencia + "]");

            // Procedure failures are rethrown as a BusinessException that keeps the original as
            // its inner exception.
            try
            {
                var sp = new StoredProcedure("Purchasing", "RecepcionComprobante", this.Connection, this.Transaction);

                sp.Parameters.Add("@IdRecepcion", DbType.String).Value = Recepcion.Identity;
                sp.Parameters.Add("@IdComprobante", DbType.String).Value = Recepcion.IdComprobante;

                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("", ex);
            }            
        }
        
        /// <summary>
        /// Releases the voucher link with RecepcionComprobanteCNL; a blank IdComprobante leaves
        /// nothing to release.
        /// </summary>
        public void DesMarcarComprobante(RecepcionInfo Recepcion)
        {
            if (Recepcion.IdComprobante.Trim() != string.Empty)
            {
                var sp = new StoredProcedure("Purchasing", "RecepcionComprobanteCNL", this.Connection, this.Transaction);

                sp.Parameters.Add("@IdRecepcion", DbType.String).Value = Recepcion.Identity;
                sp.Parameters.Add("@IdComprobante", DbType.String).Value = Recepcion.IdComprobante;

                sp.Execute();
            }
        }

        /// <summary>
        /// Passing 0 keeps the order supplier's own beneficiary on the payable.
        /// </summary>
        public CuentaPorPagarInfo GenerarCXP(RecepcionInfo Recepcion) 
        {
            return this.GenerarCXP(Recepcion, 0);
        }
        
        /// <summary>
        /// Creates the account payable for a reception. The order supplies the supplier, credit
        /// days and any advance, and each line with a positive quantity becomes a payable line.
        /// When lines exist, the payable is saved, charged to the statement, reloaded, activated
        /// and linked back through RecepcionCuentaPorPagar. With no such lines nothing is saved and
        /// the bare object is returned. Errors inside the try, including the already-generated
        /// check, are rewrapped with the reception's identity.
        /// </summary>
        public CuentaPorPagarInfo GenerarCXP(RecepcionInfo Recepcion, int IdBeneficiario)
        {
            var CXPInfo = new CuentaPorPagarInfo();
            var cXPService = new CuentaPorPagarService(this.SessionID, this.Connection, this.Transaction);
            // The order and any advance are read before the try, so failures there propagate
            // without the wrapping below.
            var orden = new OrdenService(this.SessionID, this.Connection, this.Transaction).GetDetail(Recepcion.IdOrdenTit);

            // Factor applied to every billed quantity; it stays 1 when the order has no advance.
            // With a decimal Porcentaje of 25 the factor is (100 - 25) / 100 = 0.75, so 8 received
            // units are billed as 6.
            decimal AdelantoPorcentaje = 1;
            if (orden.IdAnticipo.Trim() != "")
            {
                var Adelanto = new AdelantoService(this.SessionID, this.Connection, this.Transaction);
                var AdelantoInfo = Adelanto.GetDetail(orden.IdAnticipo);
                AdelantoPorcentaje = ((100 - AdelantoInfo.Porcentaje) / 100);
            }

            try
            {
                // A reception carries at most one payable; a non-blank IdCuentaPorPagarTit stops a
                // second one.
                if (Recepcion.IdCuentaPorPagarTit.Trim() != string.Empty)
                {
                    throw new BusinessException("El documento de recibo ya tiene generado un documento de CXP con folio: " + Recepcion.IdCuentaPorPagarTit);
                }

                var operacionService = new OperacionTipoService(this.SessionID, this.Connection, this.Transaction);
                // The cached operation type supplies the payable's IdOperacionTipo.
                var operacionInfo = operacionService.GetDetailFromCache(Recepcion.IdOperacionTipo);

                CXPInfo.IdOperacionTipo = operacionInfo.OperacionTipo.Identity;
                var service = new DocumentTypeService(this.SessionID, this.Connection, this.Transaction);

                CXPInfo.IdBeneficiario = orden.Proveedor.Beneficiario.Identity;
                // A positive IdBeneficiario replaces the supplier's beneficiary; 0 or a negative
                // value keeps it.
                if (IdBeneficiario > 0)
                    CXPInfo.IdBeneficiario = IdBeneficiario;
                // Due date is the reception's FechaSys plus 30 days when the credit days are 30.
                // Credit days always come from the order supplier's beneficiary, even when the
                // beneficiary was overridden above.
                CXPInfo.Vencimiento = Recepcion.FechaSys.AddDays(orden.Proveedor.Beneficiario.DiasCredito);
                
                // An empty IdRecepcionSinOC makes the reception itself the referenced document;
                // otherwise the payable points at that reference and its own date.
                if (Recepcion.IdRecepcionSinOC == "")
                {
                    CXPInfo.IdDocumentoRef = Recepcion.Identity;
                    CXPInfo.FechaDocumentoRef = Recepcion.FechaSys;
                }
                else
                {
                    CXPInfo.IdDocumentoRef = Recepcion.IdRecepcionSinOC;
                    CXPInfo.FechaDocumentoRef = Recepcion.FechaRecepcionSinOC;
                }

                CXPInfo.IdDivisa = Recepcion.IdDivisa;
                CXPInfo.TipoCambio = Recepcion.TipoCambio;
                // A null UUID is replaced by a fixed placeholder string and a null Serie by an
                // empty string, so neither reaches the payable as null.
                CXPInfo.UUID = Recepcion.UUID == null ? "0000-0000-0000-000000000000" : Recepcion.UUID;
                CXPInfo.ReferenciaAlf = Recepcion.Serie == null ? "" : Recepcion.Serie;
                CXPInfo.ReferenciaNum = Recepcion.Folio;
                CXPInfo.IdSucursal = Recepcion.IdSucursal;

                // Zero and negative quantities are skipped. Descuentos, CostoUnitario and
                // Impuestos are copied from the reception line as they are; only Cantidad is
                // scaled by the advance factor.
                Recepcion.Details.FindAll(d => d.Cantidad > 0).ForEach((item) =>
                {
                    var detail = new CuentaPorPagarDetail();

                    detail.CodigoConcepto = item.Codigo;
                    detail.DescripcionConcepto = item.Descripcion;
                    detail.Cantidad = item.Cantidad * AdelantoPorcentaje;
                    detail.IdFlujo = 0;
                    detail.Descuentos = item.Descuentos;
                    detail.CostoUnitario = item.CostoUnitario;
                    detail.Impuestos = item.Impuestos;

                    detail.SetAdded();

                    CXPInfo.Details.Add(detail);
                });
                
                if (CXPInfo.Details.Count > 0)
                {
                    // Update assigns the identity, and CargoEstadoCuenta then posts the charge.
                    // GetDetail reloads the saved payable, and only then is it activated and
                    // linked to the reception.
                    CXPInfo = cXPService.Update(CXPInfo);
                    cXPService.CargoEstadoCuenta(CXPInfo);
                    CXPInfo = cXPService.GetDetail(CXPInfo.Identity);
                    cXPService.Activate(CXPInfo.Identity);

                    var spCuentaRecep = new StoredProcedure("Purchasing", "RecepcionCuentaPorPagar", Connection, Transaction);
                    spCuentaRecep.Parameters.Add("@IdRecepcion", DbType.String).Value = Recepcion.Identity;
                    spCuentaRecep.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = CXPInfo.Identity;

                    spCuentaRecep.Execute();
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar la cuenta por pagar del documento de recepcion: " + Recepcion.Identity, ex);
            }

            return CXPInfo;
        }
        
        /// <summary>
        /// Reverses GenerarCXP. It refuses when the payable's Total differs from its Saldo, meaning
        /// something already reduced the balance, or when a contrarecibo is linked. Otherwise it
        /// cancels the statement charge and deactivates the payable. An empty IdCuentaPorPagarTit
        /// skips everything.
        /// </summary>
        public void CancelarCXP(RecepcionInfo Recepcion)
        {
            if (Recepcion.IdCuentaPorPagarTit != string.Empty)
            {
                var service = new CuentaPorPagarService(this.SessionID, this.Connection, this.Transaction);
                var cuentaInfo = service.GetDetail(Recepcion.IdCuentaPorPagarTit);
                
                if (cuentaInfo.Total != cuentaInfo.Saldo)
                    throw new BusinessException("No es posible cancelar una Cuenta por cobrar que ya no contiene el saldo original");

                if (cuentaInfo.IdContrareciboTit.Trim() != string.Empty)
                    throw new BusinessException("No es posible cancelar un movimiento que tiene relacionado un contrarecibo[" + cuentaInfo.IdContrareciboTit + "]");

                service.CancelarCargoEstadoCuenta(cuentaInfo);
                service.Deactivate(cuentaInfo.Identity);
            }
        }

        /// <summary>
        /// Records budget consumption for a reception. The budget type comes from the department of
        /// the reception's order, not of each line, and type "N" skips the step. Lines are grouped
        /// by budget and budget category, with amounts summed as quantity times unit cost. Groups
        /// with an empty IdPresupuesto are dropped. Lines of 2 × 50 and 1 × 30 in one budget and
        /// category post a single 130.
        /// </summary>
        public void UtilizarApartadoPresupuesto(RecepcionInfo Recepcion)
        {
            var depFound = new DepartamentoInfo();
            var orden = new OrdenInfo();

            var depService = new DepartamentoService(this.SessionID, this.Connection, this.Transaction);
            var ordenService = new OrdenService(this.SessionID, this.Connection, this.Transaction);

            orden = ordenService.GetDetail(Recepcion.IdOrdenTit);
            depFound = depService.GetDetailFromCache(orden.IdDepartamento);

            if (depFound.TipoPresupuesto != "N")
            {
                var service = new PresupuestosService(this.SessionID, this.Connection, this.Transaction);

                var Detalles = Recepcion.Details.GroupBy(d => new { d.IdPresupuesto, d.IdCategoriaPresupuestal }).Select(g => new { Currency = g.Key, Total = g.Sum(s => s.Cantidad * s.CostoUnitario) }).Where(x => x.Currency.IdPresupuesto != "");
                foreach (var detail in Detalles)
                {
                    service.UtilizarApartado(detail.Currency.IdPresupuesto, detail.Currency.IdCategoriaPresupuestal, detail.Total, Recepcion.Identity);
                }
            }
        }

        /// <summary>
        /// Mirror of UtilizarApartadoPresupuesto: it posts the same grouped totals negated, so the
        /// 130 of that example is sent as -130 to UtilizarApartado.
        /// </summary>
        public void UtilizarApartadoPresupuestoCNL(RecepcionInfo Recepcion)
        {
            var depFound = new DepartamentoInfo();
            var orden = new OrdenInfo();

            var depService = new DepartamentoService(this.SessionID, this.Connection, this.Transaction);
            var ordenService = new OrdenService(this.SessionID, this.Connection, this.Transaction);

            orden = ordenService.GetDetail(Recepcion.IdOrdenTit);
            depFound = depService.GetDetailFromCache(orden.IdDepartamento);

            if (depFound.TipoPresupuesto != "N")
            {
                var service = new PresupuestosService(this.SessionID, this.Connection, this.Transaction);

                var Detalles = Recepcion.Details.GroupBy(d => new { d.IdPresupuesto, d.IdCategoriaPresupuestal }).Select(g => new { Currency = g.Key, Total = g.Sum(s => s.Cantidad * s.CostoUnitario) }).Where(x => x.Currency.IdPresupuesto != "");
                foreach (var detail in Detalles)
                {
                    service.UtilizarApartado(detail.Currency.IdPresupuesto, detail.Currency.IdCategoriaPresupuestal, detail.Total * -1, Recepcion.Identity);
                }
            }
        }
        #endregion

        #region Generar PDF

        /// <summary>
        /// Renders the reception PDF, stores it as a temporary file and returns a link whose file
        /// name is the reception id plus ".pdf". Any failure, rendering included, is wrapped with
        /// the reception id.
        /// </summary>
        public FileLink GenerarPdf(string idRecepcion)
        {
            try
            {

                var fprodLink = new FileLink();
                var content = GenerarPdfFormato(idRecepcion);

                var serv = new FileService(this.SessionID, this.Connection, this.Transaction);
                var savedFile = serv.Save(new TemporaryFileInfo()
                {
                    Content = content,
                    ContentType = "pdf",
                    Extension = "pdf"
                });

                fprodLink.FileName = idRecepcion + ".pdf";
                fprodLink.Uri = savedFile.FileUri;

                return fprodLink;
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al generar el archivo PDF temporal de la recepcion: " + idRecepcion, exception);
            }
        }
                
        /// <summary>
        /// Builds the PDF bytes from a local RDLC report. The data come from
        /// fxOrdenesRecepcionesRPT. The branch is read from its first row, or is 0 when there are
        /// no rows. The branch drives the company lookup and the choice of the branch's RECEPCION
        /// format, whose stored file is the report definition.
        /// </summary>
        protected byte[] GenerarPdfFormato(string IdRecepcion)
        {
            var fxOrdenesRecepcionesRPT = new FunctionSQL("Purchasing", "fxOrdenesRecepcionesRPT", this.Connection, this.Transaction);
            fxOrdenesRecepcionesRPT.Parameters.Add("@IdRecepcion", DbType.String).Value = IdRecepcion;

            var table = fxOrdenesRecepcionesRPT.GetTable();

            var sucursalid = 0;
            if (table.Rows.Count > 0)
                sucursalid = (int)table.Rows[0]["IdSucursal"];

            var sucursalService = new SucursalService(this.SessionID, this.Connection, this.Transaction);
            var sucursalInfo = sucursalService.GetDetailFromCache(sucursalid);

            var empresaService = new EmpresaService(this.SessionID, this.Connection, this.Transaction);
            var empresaInfo = empresaService.GetDetailFromCache(sucursalInfo.SucursalBase.IdCompany);

            var report = new LocalReport();
            // Lets the report definition reference images that are not embedded in it.
            report.EnableExternalImages = true;

            
            var formatoService = new FormatoService(this.SessionID, this.Connection, this.Transaction);
            FormatoInfo formatoInfo = new FormatoInfo();

            formatoService.GetDetail(sucursalid, "RECEPCION", formatoInfo, false);

            var encoding = new UTF8Encoding();
            // The stored format file is decoded as UTF-8 text and handed to the report through a
            // StringReader.
            string rdlc = encoding.GetString(formatoInfo.Archivo.Content);
            var sr = new StringReader(rdlc);

            report.LoadReportDefinition(sr);


            var system = new InformesDS.SystemInfoDataTable();

            // The SystemInfo row with company, branch and logo bytes is added only when the
            // company has a logo; without one, the SystemInfo source is still registered but
            // empty.
            if (empresaInfo.EmpresaBase.Logo.ID != Guid.Empty)
            {
                var fileService = new FileService(this.SessionID, this.Connection, this.Transaction);
                var row = system.NewSystemInfoRow();
                row.Empresa = empresaInfo.EmpresaBase.Nombre;
                row.Sucursal = sucursalInfo.SucursalBase.Nombre;
                row.Logo = fileService.GetContent(empresaInfo.EmpresaBase.Logo.ID);

                system.AddSystemInfoRow(row);
            }
            
            // The data source names SystemInfo and RecepcionesRPT and the IdRecepcion parameter
            // must match the names declared in the stored report definition.
            report.DataSources.Add(new ReportDataSource("SystemInfo", system));
            report.DataSources.Add(new ReportDataSource("RecepcionesRPT", table));

            var parameters = new List<ReportParameter>();
            parameters.Add(new ReportParameter("IdRecepcion", IdRecepcion));

            report.SetParameters(parameters);
            report.Refresh();

            string mimeType = string.Empty;
            string encoding2 = string.Empty;
            string extension = string.Empty;
            Warning[] warnings = null;
            string[] streamIds = null;

            // Letter-size page, 8.5 by 11 inches, with half-inch margins on every side.
            string deviceInfo = "<DeviceInfo>" +
                                "  <OutputFormat>PDF</OutputFormat>" +
                                "  <PageWidth>8.5in</PageWidth>" +
                                "  <PageHeight>11in</PageHeight>" +
                                "  <MarginTop>0.5in</MarginTop>" +
                                "  <MarginLeft>0.5in</MarginLeft>" +
                                "  <MarginRight>0.5in</MarginRight>" +
                                "  <MarginBottom>0.5in</MarginBottom>" +
                                "</DeviceInfo>";

            // Render returns the whole PDF as one byte array.
            var bytes = report.Render("PDF", deviceInfo, out mimeType, out encoding2, out extension, out streamIds, out warnings);

            return bytes;
        }

        #endregion

        #region Constructors
        
        /// <summary>
        /// Binds the base document service to the Purchasing schema, the Recepciones and
        /// RecepcionesDet tables, the PURCHASING_RECEP tag and the IdRecepcion key. The connection
        /// and transaction stored here are passed to every service and procedure this class
        /// creates.
        /// </summary>
        public RecepcionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Purchasing", "Recepciones", "RecepcionesDet", "PURCHASING_RECEP", "IdRecepcion", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        /// The shorter overloads chain to the main constructor, leaving the transaction, then the
        /// connection, null; the internal one uses an empty session id.
        /// </summary>
        public RecepcionService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null) { }

        public RecepcionService(Guid sessionID)
            : this(sessionID, null) { }

        internal RecepcionService()
            : this(Guid.Empty) { }

        #endregion

        #region Metodos Sobreescritos

        public override RecepcionInfo Create()
        {
            return new RecepcionInfo();
        }

        /// <summary>
        /// Extends the base load with reception columns read from DocInfo. Nullable entry, payable
        /// and voucher dates fall back to a fixed 1900 sentinel when the column is DBNull. UUID,
        /// Serie and Folio are set only when present, otherwise they keep what the object already
        /// held. The supplier is loaded only for a positive IdProveedor, and taxes are loaded last,
        /// matched by ID to the details the object holds.
        /// </summary>
        public override RecepcionInfo GetDetail(string documentId)
        {
            RecepcionInfo recepcion = base.GetDetail(documentId);

            recepcion.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
            recepcion.IdCentralCompras = (int)DocInfo["IdCentralCompras"];
            recepcion.IdCentroRecepcion = (int)DocInfo["IdCentroRecepcion"];
            recepcion.IdProveedor = (int)DocInfo["IdProveedor"];
            recepcion.IdOrdenTit = DocInfo["IdOrdenTit"].ToString();
            recepcion.FechaOrden = (DateTime)DocInfo["FechaOrden"];
            recepcion.IdOperacionTipo = (int)DocInfo["IdOperacionTipo"];
            recepcion.IdRecepcionSinOC = DocInfo["IdRecepcionSinOC"].ToString();
            recepcion.FechaRecepcionSinOC = (DateTime)DocInfo["FechaRecepcionSinOC"];
            recepcion.IdEntrada = DocInfo["IdEntrada"].ToString();

            if (DocInfo["FechaEntrada"] !=  DBNull.Value)
                recepcion.FechaEntrada = (DateTime)DocInfo["FechaEntrada"];
            else
                recepcion.FechaEntrada = new DateTime(1900,1,1);

            recepcion.IdCuentaPorPagarTit = DocInfo["IdCuentaPorPagarTit"].ToString();
            
            if (DocInfo["FechaCuentaPorPagar"] != DBNull.Value)
                recepcion.FechaCuentaPorPagar = (DateTime)DocInfo["FechaCuentaPorPagar"];
            else
                recepcion.FechaCuentaPorPagar = new DateTime(1900, 1, 1);

            
            recepcion.IdComprobante = DocInfo["IdComprobante"].ToString();

            if (DocInfo["FechaComprobante"] != DBNull.Value)
                recepcion.FechaComprobante = (DateTime)DocInfo["FechaComprobante"];
            else
                recepcion.FechaComprobante = new DateTime(1900, 1, 1);

            if (DocInfo["UUID"] != DBNull.Value)
                recepcion.UUID = DocInfo["UUID"].ToString();

            if (DocInfo["Serie"] != DBNull.Value)
                recepcion.Serie = DocInfo["Serie"].ToString();

            // Folio is read as a 64-bit integer.
            if (DocInfo["Folio"] != DBNull.Value)
                recepcion.Folio = (long)DocInfo["Folio"];

            recepcion.IdDivisa = (int)DocInfo["IdDivisa"];
            recepcion.TipoCambio = (decimal)DocInfo["TipoCambio"];
            recepcion.Flete = (decimal)DocInfo["Flete"];

            var proveedorService = new ProveedorService(this.SessionID, this.Connection, this.Transaction);
            if (recepcion.IdProveedor > 0)
                proveedorService.GetDetail(recepcion.IdProveedor, recepcion.Proveedor, false);

            recepcion.CentroRecepcion = DocInfo["CentroRecepcion"].ToString();
            LoadImpuestosDetail(recepcion);
            return recepcion;
        }

        /// <summary>
        /// SPUpdate is filled with the reception's own columns before base.Update is called. The
        /// tax summary is then saved against the document that call returns, so it carries the
        /// saved identity.
        /// </summary>
        public override RecepcionInfo Update(RecepcionInfo recepcion)
        {
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = recepcion.FechaAfectacion;
            SPUpdate.Parameters.Add("@IdCentralCompras", DbType.Int32).Value = recepcion.IdCentralCompras;
            SPUpdate.Parameters.Add("@IdCentroRecepcion", DbType.Int32).Value = recepcion.IdCentroRecepcion;
            SPUpdate.Parameters.Add("@IdProveedor", DbType.Int32).Value = recepcion.IdProveedor;
            SPUpdate.Parameters.Add("@IdOrdenTit", DbType.String).Value = recepcion.IdOrdenTit;
            SPUpdate.Parameters.Add("@FechaOrden", DbType.DateTime).Value = recepcion.FechaOrden;
            SPUpdate.Parameters.Add("@IdOperacionTipo", DbType.Int32).Value = recepcion.IdOperacionTipo;
            SPUpdate.Parameters.Add("@IdRecepcionSinOC", DbType.String).Value = recepcion.IdRecepcionSinOC;
            SPUpdate.Parameters.Add("@FechaRecepcionSinOC", DbType.DateTime).Value = recepcion.FechaRecepcionSinOC;
            SPUpdate.Parameters.Add("@IdComprobante", DbType.String).Value = recepcion.IdComprobante;
            SPUpdate.Parameters.Add("@FechaComprobante", DbType.DateTime).Value = recepcion.FechaComprobante;
            SPUpdate.Parameters.Add("@IdDivisa", DbType.Int32).Value = recepcion.IdDivisa;
            SPUpdate.Parameters.Add("@TipoCambio", DbType.Decimal).Value = recepcion.TipoCambio;
            SPUpdate.Parameters.Add("@Subtotal", DbType.Decimal).Value = recepcion.Subtotal;
            SPUpdate.Parameters.Add("@ImpuestosTrasladados", DbType.Decimal).Value = recepcion.ImpuestosTrasladados;
            SPUpdate.Parameters.Add("@ImpuestosRetenidos", DbType.Decimal).Value = recepcion.ImpuestosRetenidos;
            SPUpdate.Parameters.Add("@Descuentos", DbType.Decimal).Value = recepcion.Descuentos;
            SPUpdate.Parameters.Add("@Flete", DbType.Decimal).Value = recepcion.Flete;
            SPUpdate.Parameters.Add("@Total", DbType.Decimal).Value = recepcion.Total;

            var document = base.Update(recepcion);
            SaveImpuestos(document, recepcion.Impuestos);
            return document;
        }
        
        public override RecepcionDetail CreateDetail()
        {
            return new RecepcionDetail();
        }

        protected override void UpdateDetail(RecepcionInfo document, RecepcionDetail docDetail)
        {
            var spDetail = new StoredProcedure("Purchasing", "RecepcionesDetUPD", this.Connection, this.Transaction);

            spDetail.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
            spDetail.Parameters.Add("@IdRecepcion", DbType.String).Value = document.Identity;
            spDetail.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            spDetail.Parameters.Add("@IdOrdenDetRef", DbType.Int32).Value = docDetail.IdOrdenDetRef;
            spDetail.Parameters.Add("@IdArticulo", DbType.Int32).Value = docDetail.IdArticulo;
            spDetail.Parameters.Add("@IdServicio", DbType.Int32).Value = docDetail.IdServicio;
            spDetail.Parameters.Add("@Cantidad", DbType.Decimal).Value = docDetail.Cantidad;
            spDetail.Parameters.Add("@IdUnidadMedida", DbType.Int32).Value = docDetail.IdUnidadMedida;
            spDetail.Parameters.Add("@CostoUnitario", DbType.Decimal).Value = docDetail.CostoUnitario;
            spDetail.Parameters.Add("@IdFlujo", DbType.Int32).Value = docDetail.IdFlujo;
            spDetail.Parameters.Add("@IdDepartamento", DbType.Int32).Value = docDetail.IdDepartamento;
            spDetail.Parameters.Add("@PorcDescuento1", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento1;
            spDetail.Parameters.Add("@PorcDescuento2", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento2;
            spDetail.Parameters.Add("@PorcDescuento3", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento3;
            spDetail.Parameters.Add("@PorcDescuento4", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento4;
            spDetail.Parameters.Add("@PorcDescuento5", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento5;
            spDetail.Parameters.Add("@MontoDesc1", DbType.Decimal).Value = docDetail.Descuentos.Descuento1;
            spDetail.Parameters.Add("@MontoDesc2", DbType.Decimal).Value = docDetail.Descuentos.Descuento2;
            spDetail.Parameters.Add("@MontoDesc3", DbType.Decimal).Value = docDetail.Descuentos.Descuento3;
            spDetail.Parameters.Add("@MontoDesc4", DbType.Decimal).Value = docDetail.Descuentos.Descuento4;
            spDetail.Parameters.Add("@MontoDesc5", DbType.Decimal).Value = docDetail.Descuentos.Descuento5;

            if (docDetail is RecepcionArticuloDetail)
            {
                var artDetail = (RecepcionArticuloDetail)docDetail;

                spDetail.Parameters.Add("@IdLote", DbType.Int32).Value = artDetail.IdLote;
                spDetail.Parameters.Add("@NumSerie", DbType.String).Value = artDetail.NumSerie;
                spDetail.Parameters.Add("@FechaCaducidad", DbType.DateTime).Value = artDetail.FechaCaducidad.ToShortDateString();
                spDetail.Parameters.Add("@IdUbicacion", DbType.Int32).Value = artDetail.IdUbicacion;
            }
            else
            {
                spDetail.Parameters.Add("@IdLote", DbType.Int32).Value = 0;
                spDetail.Parameters.Add("@NumSerie", DbType.String).Value = "";
                spDetail.Parameters.Add("@FechaCaducidad", DbType.DateTime).Value = new DateTime(1901,1,1);
                spDetail.Parameters.Add("@IdUbicacion", DbType.Int32).Value = 0;
            }

            spDetail.Execute();
            // The value read back from @ID, not docDetail.ID, is what links a newly inserted line
            // to its tax rows.
            var id = (int)spDetail.Parameters["@ID"].Value;

            SaveImpuestosDetail(document, id, docDetail.Impuestos);
            
        }

        /// <summary>
        /// Rebuilds the typed detail list after the base mapping. The DataTable is serialized to
        /// JSON so that ToObject can produce article or service subclasses, and rows with neither
        /// id positive are dropped. Articles get their catalogue record, code, name and unit from
        /// cached lookups. Services get code and name, and a unit only when IdUnidadMedida is
        /// positive.
        /// </summary>
        protected override void MapDetails(RecepcionInfo document, DataTable details)
        {
            base.MapDetails(document, details);
            
            document.Details.Clear();

            var detailsJSON = JsonConvert.SerializeObject(details);
            var detailsJToken = JArray.Parse(detailsJSON);
            // _clientID is the 1-based row position, counted before the type check, so dropped
            // rows still use up a number: rows article, blank, service get 1 and 3.
            var i = 0;

            foreach (JObject json in detailsJToken)
            {
                i++;
                if (json["IdArticulo"] != null && (int)json["IdArticulo"] > 0)
                {
                    var detail = json.ToObject<RecepcionArticuloDetail>();

                    var artService = new ArticuloService(this.SessionID, this.Connection, this.Transaction);
                    detail.Articulo = artService.GetDetailFromCache(detail.IdArticulo);
                    detail.Codigo = detail.Articulo.Code;
                    detail.Descripcion = detail.Articulo.Nombre;
                    detail.UnidadMedida = new UnidadMedidaService(this.SessionID, this.Connection, this.Transaction).GetDetailFromCache(detail.IdUnidadMedida);
                    detail._clientID = i;

                    document.Details.Add(detail);
                    
                }else if (json["IdServicio"] != null && (int)json["IdServicio"] > 0)
                {
                    var detail = json.ToObject<RecepcionServicioDetail>();

                    var serService = new ServicioService(this.SessionID, this.Connection, this.Transaction);
                    detail.Servicio = serService.GetDetailFromCache(detail.IdServicio);
                    detail.Codigo = detail.Servicio.Code;
                    detail.Descripcion = detail.Servicio.Nombre;

                    if (detail.IdUnidadMedida > 0)
                        detail.UnidadMedida = new UnidadMedidaService(this.SessionID, this.Connection, this.Transaction).GetDetailFromCache(detail.IdUnidadMedida);

                    detail._clientID = i;
                    document.Details.Add(detail);
                }
            }
        }


        /// <summary>
        /// Dispatches activities by tag. ENTRANCE runs the warehouse entry, then order balances and
        /// budget, then voucher marking; a voucher already taken throws after the earlier steps
        /// have run. CXP generates the payable with the supplier's own beneficiary. Other tags do
        /// nothing here.
        /// </summary>
        protected override void ApplyActivity(RecepcionInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            if (activity.Tag == "ENTRANCE")
            {
                GenerarEntradaAlmacen(document);
                SaldosAfectarOC(document);
                MarcarComprobante(document);
            }

            if (activity.Tag == "CXP")
            {
                GenerarCXP(document);
            }
        }

        /// <summary>
        /// Undo counterpart of ApplyActivity with the same tags: ENTRANCE cancels the entry,
        /// returns the order balances and budget, and frees the voucher, while CXP cancels the
        /// payable.
        /// </summary>
        protected override void CancelActivity(RecepcionInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "ENTRANCE")
            {
                CancelarEntradaAlmacen(document);
                SaldosCancelarOC(document);
                DesMarcarComprobante(document);
            }

            if (activity.Tag == "CXP")
            {
                CancelarCXP(document);
            }

        }

        /// <summary>
        /// Rejects the document when an article line whose stock item handles serial numbers has an
        /// empty NumSerie; service lines are not checked. Documents that pass go on to the base
        /// validation.
        /// </summary>
        protected override bool ValidateInfo(RecepcionInfo info)
        {
            foreach (RecepcionDetail detail in info.Details)
            {
                if (detail is RecepcionArticuloDetail)
                {
                    var artDetail = (RecepcionArticuloDetail)detail;

                    if (artDetail.Articulo.ArticuloStock.ManejaSeries && artDetail.NumSerie == string.Empty)
                        throw new BusinessException("Existen detalles configurados con numero de serie que no se han establecido");

                }
            }

            return base.ValidateInfo(info);
        }

        private void SaveImpuestosDetail(RecepcionInfo document, int idDetail, List<ImpuestoDetailInfo> impuestos)
        {
            try
            {
                impuestos.ForEach(i =>
                {
                    StoredProcedure spDetImp = new StoredProcedure("purchasing", "RecepcionesImpuestosDetUPD", this.Connection, this.Transaction);
                    spDetImp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                    spDetImp.Parameters.Add("@IdRecepcionDet", DbType.Int32).Value = idDetail;
                    spDetImp.Parameters.Add("@IdRecepcion", DbType.String).Value = document.Identity;
                    spDetImp.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
                    spDetImp.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.Impuesto.Identity;
                    spDetImp.Parameters.Add("@Base", DbType.Decimal).Value = i.Base;
                    spDetImp.Parameters.Add("@TipoFactor", DbType.String).Value = i.TipoFactor;
                    spDetImp.Parameters.Add("@TasaOCuota", DbType.String).Value = i.TasaOCuota;
                    spDetImp.Parameters.Add("@Importe", DbType.Decimal).Value = i.Importe;
                    spDetImp.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;
                    spDetImp.Execute();
                });
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al guardar los impuestos de la partida de recepcion. " + document.Identity, exception);
            }
        }
        
        /// <summary>
        /// Loads all detail taxes of the reception in one query and resolves each tax definition
        /// from the cache. It then gives each detail the subset whose IdDetail equals its ID; a
        /// detail with no match gets an empty list.
        /// </summary>
        private void LoadImpuestosDetail(RecepcionInfo document)
        {
            try
            {
                FunctionSQL ImpuestosDetail = new FunctionSQL("purchasing", "fxRecepcionesImpuestosDetail", this.Connection, this.Transaction);
                ImpuestosDetail.Parameters.Add("@IdRecepcion", DbType.String).Value = document.Identity;
                ImpuestosDetail.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;

                var dataTableImp = ImpuestosDetail.GetTable();

                List<ImpuestoDetailInfo> Impuestos = DataTableUtils.ToList<ImpuestoDetailInfo>(dataTableImp);

                Impuestos.ForEach(i =>
                {
                    ImpuestoService impuestoService = new ImpuestoService(this.SessionID, this.Connection, this.Transaction);
                    i.Impuesto = impuestoService.GetDetailFromCache(i.IdImpuesto);
                });

                document.Details.ForEach(detail =>
                {
                    detail.Impuestos = Impuestos.FindAll(i => i.IdDetail == detail.ID);
                });
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al cargar el detalle de impuestos de la recepcion: " + document.Identity, exception);
            }
        }
        
        private void SaveImpuestos(RecepcionInfo document, List<ImpuestoResumenInfo> impuestos)
        {
            try
            {
                impuestos.ForEach(i =>
                {
                    StoredProcedure spImp = new StoredProcedure("purchasing", "RecepcionesImpuestosUPD", this.Connection, this.Transaction);
                    spImp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                    spImp.Parameters.Add("@IdRecepcion", DbType.String).Value = document.Identity;
                    spImp.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
                    spImp.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.Impuesto.Identity;
                    spImp.Parameters.Add("@Importe", DbType.Decimal).Value = i.Importe;
                    spImp.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;
                    spImp.Execute();
                });
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al guardar el resumen de impuestos de la recepcion: " + document.Identity, exception);
            }
        }

        

        #endregion
    }
    
}
