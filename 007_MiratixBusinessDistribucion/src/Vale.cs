/*
 * Defines a document model for a vale and one for its payment, and both work out their money
 * totals from their detail lines. ValeInfo uses each line's Cantidad; ValePagoInfo repeats the
 * same formulas using CantidadVTA and holds a ValeInfo. Detail lines whose State is "DELETED" are
 * skipped in every calculation. Per-line taxes are grouped into the Impuestos summary, and
 * ImpuestosTrasladados, ImpuestosRetenidos and Total read that summary. All computed properties
 * are recalculated on each read, so every read of Total rebuilds the tax summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion {
    [JsonObject(MemberSerialization.OptOut)]
    public class ValeInfo : DocumentInfo<ValeDetail> {
        public int IdValeTipo { get; set; }
        public string IdDocumentoRef { get; set; }
        public DateTime FechaDocumentoRef { get; set; }
        public int IdCliente { get; set; }
        public int IdEmpleadoPreventa { get; set; }
        public int IdEmpleadoReparto { get; set; }
        public int IdRutaPreventa { get; set; }
        public int IdRutaReparto { get; set; }
        public DateTime FechaCarga { get; set; }
        public DateTime FechaEntrega { get; set; }
        public DateTime FechaVencimiento { get; set; }
        public DateTime FechaLiquidacion { get; set; }
        public DateTimeOffset HoraInicio { get; set; }
        public DateTimeOffset HoraFin { get; set; }
        public int IdListaPrecio { get; set; }
        public int IdTipoCaptura { get; set; }
        public int Prorrogas { get; set; }
        public int Pagos { get; set; }
        public int IdOrigen { get; set; }
        public string IdFactura { get; set; }
        public DateTime FechaFactura { get; set; }
        public string IdVenta { get; set; }
        public DateTime FechaVenta { get; set; }

        /// <summary>
        /// Lines in any State other than "DELETED" are counted, and no rounding is applied.
        /// </summary>
        public decimal TotalCantidad => Details.Where(d => d.State != "DELETED").Sum(d => d.Cantidad);

        public int IdDivisa { get; set; }
        public decimal TipoCambio { get; set; }

        /// <summary>
        /// The sum is not rounded; for example 3 × 10.5 + 2 × 4 gives 39.5.
        /// </summary>
        [Measure("Sub total")]
        public decimal SubTotal => Details.Where(d => d.State != "DELETED").Sum(d => d.Cantidad * d.PrecioUnitario);

        /// <summary>
        /// The summary it filters already leaves out deleted lines and rounds each line's amount to
        /// 4 decimals.
        /// </summary>
        [Measure("Impuestos trasladados")]
        public decimal ImpuestosTrasladados => Impuestos
            .Where(i => i.TipoAplicacion == "T")
            .Sum(i => i.Importe);

        [Measure("Impuestos retenidos")]
        public decimal ImpuestosRetenidos => Impuestos
            .Where(i => i.TipoAplicacion == "R")
            .Sum(i => i.Importe);

        /// <summary>
        /// Descuentos.Total is multiplied by the line's Cantidad, so it is treated as an amount per
        /// unit.
        /// </summary>
        [Measure("Descuentos")]
        public decimal Descuentos => Details
            .Where(d => d.State != "DELETED")
            .Sum(d => d.Cantidad * d.Descuentos.Total);

        public decimal Flete { get; set; }
        public decimal Comision { get; set; }

        /// <summary>
        /// Rounding to 4 decimals, away from zero, happens once on the combined result; for example
        /// 39.5 − 1.5 + 6.08 − 0 gives 44.08.
        /// </summary>
        [Measure("Total")]
        public decimal Total => decimal.Round(SubTotal - Descuentos + ImpuestosTrasladados - ImpuestosRetenidos, 4, MidpointRounding.AwayFromZero);

        public int IdWorkFlowStep { get; set; }
        [JsonProperty]
        public ClienteInfo Cliente { get; internal set; }

        public RutasRepartoInfo RutaReparto { get; internal set; }

        /// <summary>
        /// Flattens the taxes of each non-deleted line and groups them by tax Identity and
        /// TipoAplicacion. Each entry's Importe is multiplied by its line's Cantidad and rounded to
        /// 4 decimals before it is added. For example, 1.23456 × 2 rounds to 2.4691, and adding 0.5
        /// × 1 gives a group total of 2.9691.
        /// </summary>
        public List<ImpuestoResumenInfo> Impuestos {
            get {
                List<ImpuestoResumenInfo> impuestos = new List<ImpuestoResumenInfo>();

                var group = from d in Details
                            where d.State != "DELETED"
                            from i in d.Impuestos
                            select new { d, i } into a
                            group new { a.i.Impuesto, a.i.TipoAplicacion, a.d.Cantidad, a.i.Importe } by new { IdImpuesto = a.i.Impuesto.Identity, a.i.TipoAplicacion } into g
                            select new {
                                IdImpuesto = g.Key.IdImpuesto,
                                TipoAplicacion = g.Key.TipoAplicacion,
                                Importe = g.Sum(x => System.Math.Round(x.Importe * x.Cantidad, 4, MidpointRounding.AwayFromZero)),
                                Details = g.ToList()
                            };

                // If no line has taxes, the loop does not run and the result is an empty list, so
                // both tax measures come out as 0.
                foreach (var i in group) {
                    var resumen = new ImpuestoResumenInfo();
                    resumen.IdImpuesto = i.IdImpuesto;
                    // The Impuesto object comes from the group's first entry only; later entries
                    // with the same Identity are not compared with it.
                    resumen.Impuesto = i.Details.First().Impuesto;
                    resumen.TipoAplicacion = i.TipoAplicacion;
                    resumen.Importe = i.Importe;
                    impuestos.Add(resumen);
                }

                // A new list is built on every read, so changes made to the returned list are
                // lost.
                return impuestos;
            }
        }

        /// <summary>
        /// Dates and hours start at 1900-01-01, with zero offset for the hours. Cliente and
        /// RutaReparto start as empty objects, not null.
        /// </summary>
        public ValeInfo() {
            IdDocumentoRef = string.Empty;
            IdFactura = string.Empty;
            IdVenta = string.Empty;
            FechaCarga = new DateTime(1900, 1, 1);
            FechaEntrega = new DateTime(1900, 1, 1);
            FechaVencimiento = new DateTime(1900, 1, 1);
            FechaLiquidacion = new DateTime(1900, 1, 1);
            FechaDocumentoRef = new DateTime(1900, 1, 1);
            FechaFactura = new DateTime(1900, 1, 1);
            FechaVenta = new DateTime(1900, 1, 1);
            HoraInicio = new DateTimeOffset(1900, 1, 1, 0, 0, 0, new TimeSpan(0));
            HoraFin = new DateTimeOffset(1900, 1, 1, 0, 0, 0, new TimeSpan(0));
            Cliente = new ClienteInfo();
            RutaReparto = new RutasRepartoInfo();
        }
    }

    /// <summary>
    /// Only CantidadVTA, PrecioUnitario, Impuestos and Descuentos feed ValePagoInfo's money totals.
    /// CantidadREC is only summed into TotalCantidadREC, and CantidadVale and CantidadSaldo are
    /// stored without being used here.
    /// </summary>
    public class ValePagoDetail : DocumentDetail {
        public int IdProducto { get; set; }
        public decimal CantidadREC { get; set; }
        public decimal CantidadVTA { get; set; }
        public decimal CantidadVale { get; set; }
        public decimal CantidadSaldo { get; set; }
        public decimal PrecioUnitario { get; set; }
        public int IdLote { get; set; }
        public string NumSerie { get; set; }
        public DateTime FechaCaducidad { get; set; }
        public List<ImpuestoDetailInfo> Impuestos { get; set; }
        public DescuentosInfo Descuentos { get; set; }

        public ProductosInfo Producto { get; internal set; }

        /// <summary>
        /// ValePagoInfo dereferences Impuestos and Descuentos on every non-deleted line. They start
        /// non-null, and setting either to null would make those totals throw.
        /// </summary>
        public ValePagoDetail() {
            NumSerie = string.Empty;
            FechaCaducidad = new DateTime(1900, 1, 1);
            Producto = new ProductosInfo();
            Impuestos = new List<ImpuestoDetailInfo>();
            Descuentos = new DescuentosInfo();
        }
    }

    /// <summary>
    /// The same calculations as ValeInfo, except that CantidadVTA is the quantity everywhere, so a
    /// line with a CantidadVTA of 0 adds nothing to the subtotal, discounts or taxes.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class ValePagoInfo : DocumentInfo<ValePagoDetail> {
        public string IdVale { get; set; }
        public DateTime FechaVale { get; set; }
        public string IdVenta { get; set; }
        public DateTime FechaVenta { get; set; }
        public string IdDocumentoRef { get; set; }
        public DateTime FechaDocumentoRef { get; set; }

        /// <summary>
        /// Both sums skip deleted lines and are not rounded.
        /// </summary>
        public decimal TotalCantidadREC => Details.Where(d => d.State != "DELETED").Sum(d => d.CantidadREC);
        public decimal TotalCantidadVTA => Details.Where(d => d.State != "DELETED").Sum(d => d.CantidadVTA);

        public int IdDivisa { get; set; }
        public decimal TipoCambio { get; set; }

        [Measure("Sub total")]
        public decimal SubTotal => Details.Where(d => d.State != "DELETED").Sum(d => d.CantidadVTA * d.PrecioUnitario);

        [Measure("Impuestos trasladados")]
        public decimal ImpuestosTrasladados => Impuestos
            .Where(i => i.TipoAplicacion == "T")
            .Sum(i => i.Importe);

        [Measure("Impuestos retenidos")]
        public decimal ImpuestosRetenidos => Impuestos
            .Where(i => i.TipoAplicacion == "R")
            .Sum(i => i.Importe);

        [Measure("Descuentos")]
        public decimal Descuentos => Details
            .Where(d => d.State != "DELETED")
            .Sum(d => d.CantidadVTA * d.Descuentos.Total);

        public decimal Comision { get; set; }

        [Measure("Total")]
        public decimal Total => decimal.Round(SubTotal - Descuentos + ImpuestosTrasladados - ImpuestosRetenidos, 4, MidpointRounding.AwayFromZero);

        public int IdWorkFlowStep { get; set; }
        public ValeInfo Vale { get; internal set; }

        /// <summary>
        /// Groups and rounds the same way as ValeInfo.Impuestos, multiplying by CantidadVTA. A tax
        /// on a line with a CantidadVTA of 0 still creates a group, with Importe 0.
        /// </summary>
        public List<ImpuestoResumenInfo> Impuestos {
            get {
                List<ImpuestoResumenInfo> impuestos = new List<ImpuestoResumenInfo>();

                var group = from d in Details
                            where d.State != "DELETED"
                            from i in d.Impuestos
                            select new { d, i } into a
                            group new { a.i.Impuesto, a.i.TipoAplicacion, a.d.CantidadVTA, a.i.Importe } by new { IdImpuesto = a.i.Impuesto.Identity, a.i.TipoAplicacion } into g
                            select new {
                                IdImpuesto = g.Key.IdImpuesto,
                                TipoAplicacion = g.Key.TipoAplicacion,
                                Importe = g.Sum(x => System.Math.Round(x.Importe * x.CantidadVTA, 4, MidpointRounding.AwayFromZero)),
                                Details = g.ToList()
                            };

                foreach (var i in group) {
                    var resumen = new ImpuestoResumenInfo();
                    resumen.IdImpuesto = i.IdImpuesto;
                    resumen.Impuesto = i.Details.First().Impuesto;
                    resumen.TipoAplicacion = i.TipoAplicacion;
                    resumen.Importe = i.Importe;
                    impuestos.Add(resumen);
                }

                return impuestos;
            }
        }

        /// <summary>
        /// Vale starts as a new empty ValeInfo, not null.
        /// </summary>
        public ValePagoInfo() {
            IdVale = string.Empty;
            IdVenta = string.Empty;
            IdDocumentoRef = string.Empty;
            FechaDocumentoRef = new DateTime(1900, 1, 1);
            FechaVale = new DateTime(1900, 1, 1);
            FechaVenta = new DateTime(1900, 1, 1);
            Vale = new ValeInfo();
        }
    }
}
