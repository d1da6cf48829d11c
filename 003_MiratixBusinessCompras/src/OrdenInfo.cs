/*
 * Models a purchase order whose money totals are computed on every read from its non-deleted
 * detail lines and their taxes, not stored. Subtotal and Descuentos sum line amounts times
 * quantity, and Impuestos groups and rounds line taxes per tax. Total combines these and rounds to
 * the currency's decimals, so Divisa must hold a DivisaInfo before any total is read. The
 * constructor gives one by default.
 */
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Miratix.Business.Compras
{
    /// <summary>
    /// With OptOut, Json.NET serializes every public member unless it is marked to be ignored, so
    /// the computed totals are written out as well.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class OrdenInfo : DocumentInfo<OrdenDetail>
    {
        public Int32 IdDepartamento { get; set; }
        public Int32 IdProveedor { get; set; }
        public Int32 IdCentroRecepcion { get; set; }
        public Int32 IdCentralCompras { get; set; }
        public DateTimeOffset FechaEntrega { get; set; }
        public String IdDocumentoRef { get; set; }
        public DateTime FechaDocumentoRef { get; set; }
        public String IdAnticipo { get; set; }
        public DateTime FechaAnticipo { get; set; }
        public String IdRecepcionSinOC { get; set; }
        public DateTime FechaRecepcionSinOC { get; set; }
        public Int32 IdDivisa { get; set; }
        public Decimal TipoCambio { get; set; }
        [Measure("Sub total")]
        public Decimal Subtotal { get { return Details.Where(d => d.State != "DELETED").Sum(d => d.Cantidad * d.CostoUnitario); } }
        [Measure("Impuestos trasladados")]
        public Decimal ImpuestosTrasladados { get { return Impuestos.Where(i => i.TipoAplicacion == "T").Sum(i => i.Importe); } }
        [Measure("Impuestos retenidos")]
        public Decimal ImpuestosRetenidos { get { return Impuestos.Where(i => i.TipoAplicacion == "R").Sum(i => i.Importe); } }
        [Measure("Descuentos")]
        public Decimal Descuentos { get { return Details.Where(d => d.State != "DELETED").Sum(d => d.Cantidad * d.Descuentos.Total); } }
        [Measure("Flete")]
        public Decimal Flete { get; set; }
        [Measure("Total")]
        public Decimal Total { get { return decimal.Round(this.Subtotal - this.Descuentos + this.ImpuestosTrasladados - this.ImpuestosRetenidos, this.Divisa.Decimales, MidpointRounding.AwayFromZero); } }
        public String Observaciones { get; set; }
        /// <summary>
        /// Groups the line taxes by tax identity and application type ("T" or "R"). Each line's
        /// per-unit Importe times its quantity is rounded before summing, so 0.333×3 at 2 decimals
        /// gives 1.00 per line. Deleted lines are filtered here, as in Subtotal.
        /// </summary>
        public List<ImpuestoResumenInfo> Impuestos { get { var r = new List<ImpuestoResumenInfo>(); var l = from d in this.Details where d.State != "DELETED" from i in d.Impuestos select new { d = d, i = i }; var ll = from c in l select new { k = new { IdImpuesto = c.i.Impuesto.Identity, TipoAplicacion = c.i.TipoAplicacion }, Impuesto = c.i.Impuesto, Cantidad = c.d.Cantidad, Importe = c.i.Importe }; var z = from g in ll.GroupBy(x => x.k) select new { IdImpuesto = g.Key.IdImpuesto, TipoAplicacion = g.Key.TipoAplicacion, Importe = g.Sum(x => Decimal.Round(x.Importe * x.Cantidad, Divisa.Decimales, MidpointRounding.AwayFromZero)), Details = g.ToList() }; foreach (var i in z) r.Add(new ImpuestoResumenInfo { IdImpuesto = i.IdImpuesto, Impuesto = i.Details.First().Impuesto, TipoAplicacion = i.TipoAplicacion, Importe = i.Importe }); return r; } }
        /// <summary>
        /// Both Total and the per-tax rounding in Impuestos read Decimales from this object.
        /// </summary>
        public DivisaInfo Divisa { get; internal set; }
        public ProveedorInfo Proveedor { get; internal set; }

        /// <summary>
        /// Seeds strings with empty values and dates with today. Divisa and Proveedor get empty
        /// objects so that computed properties do not dereference null.
        /// </summary>
        public OrdenInfo()
        {
            IdDocumentoRef = String.Empty;
            IdAnticipo = String.Empty;
            IdRecepcionSinOC = String.Empty;
            Observaciones = String.Empty;
            FechaAnticipo = DateTime.Today;
            FechaDocumentoRef = DateTime.Today;
            FechaRecepcionSinOC = DateTime.Today;
            FechaEntrega = DateTime.Today;
            Divisa = new DivisaInfo();
            Proveedor = new ProveedorInfo();
        }
    }
}
