/*
 * Represents an expense document with header data, budget-category lines (Details), voucher lines
 * (Comprobantes) and linked payables, and derives its totals from those lists on every read. The
 * amount charged by category comes from Details, while the subtotal and discounts come from
 * Comprobantes. The two tax totals are set by the caller, and Total combines all four figures.
 * Impuestos rolls every voucher's tax lines into one entry per tax and application type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Business.Tesoreria;
using Miratix.Business.Contabilidad;

namespace Miratix.Business.Compras
{
    /// <summary>
    /// OptOut makes Json.NET serialize every public member, including the computed totals, unless a
    /// member is marked to be ignored.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class GastoInfo : DocumentInfo<GastoDetail>
    {
        public int                                   IdDepartamento                  { get; set; }
        public string                                IdPresupuesto                   { get; set; }
        public DateTime                              FechaPresupuesto                { get; set; }
        public string                                TipoBeneficiario                { get; set; }
        [Entity("Beneficiario", typeof(BeneficiarioService), typeof(BeneficiarioInfo))]
        public int                                   IdBeneficiario                  { get; set; }
        [Entity("Tipo de Gasto", typeof(GastoTipoService), typeof(GastoTipoInfo))]
        public int                                   IdGastoTipo                     { get; set; }
        public GastoTipoInfo                         GastoTipo                       { get; internal set; }
        /// <summary>
        /// Each sum skips lines whose State is "DELETED", so a removed line that is still in the
        /// list does not count.
        /// </summary>
        public decimal                               ImporteGasto                    { get { return Details.Where(d => d.State != "DELETED").Sum(d => d.Importe); } }
        public decimal                               SubTotal                        { get { return Comprobantes.Where(d => d.State != "DELETED").Sum(d => d.SubTotal); } }
        public decimal                               ImpuestosTrasladados            { get; set; }
        public decimal                               ImpuestosRetenidos              { get; set; }
        public decimal                               Descuentos                      { get { return Comprobantes.Where(d => d.State != "DELETED").Sum(d => d.Descuentos); } }
        /// <summary>
        /// Rounded to 4 decimals with midpoints away from zero; for example, 100 - 10 + 14.4 -
        /// 4.00005 = 100.39995, which becomes 100.4000.
        /// </summary>
        public decimal                               Total                           { get { return Math.Round(this.SubTotal - this.Descuentos + this.ImpuestosTrasladados - this.ImpuestosRetenidos, 4, MidpointRounding.AwayFromZero); } }
        public int                                   IdDivisa                        { get; set; }
        public decimal                               TipoCambio                      { get; set; }
        public string                                IdCuentaPorCobrar               { get; set; }
        public DateTime                              FechaCuentaPorCobrar            { get; set; }
        public string                                IdDocumentoRef                  { get; set; }
        public DateTime                              FechaDocumentoRef               { get; set; }
        public string                                Observaciones                   { get; set; }
        public List<GastoComprobanteItem>            Comprobantes                    { get; internal set; }
        public List<GastoCuentaPorPagar>             CuentasPorPagar                 { get; internal set; }
        public List<ImpuestoResumenInfo>             Impuestos
        {
            get
            {
                List<ImpuestoResumenInfo> lresults = new List<ImpuestoResumenInfo>();
                // Each tax line of each voucher is flattened into (Impuesto, TipoAplicacion,
                // Importe); a voucher with no taxes contributes nothing.
                var impuestos = from c in this.Comprobantes.SelectMany(d => d.Impuestos, (d, i) => new { d, i })
                                select new { c.i.Impuesto, c.i.TipoAplicacion, c.i.Importe };
                // The grouping is by the tax's Identity and the application type, so the same tax
                // applied in two ways yields two entries. Each line is rounded to 4 decimals
                // before summing: 1.00005 and 2.00005 give 3.0002, not 3.0001.
                var groups = from g in impuestos.GroupBy(c => new { c.Impuesto.Identity, c.TipoAplicacion})
                             select new { IdImpuesto = g.Key.Identity, TipoAplicacion = g.Key.TipoAplicacion, Importe = g.Sum(x => Math.Round(x.Importe, 4, MidpointRounding.AwayFromZero)), Details = g.ToList() };

                ImpuestoResumenInfo impuestoResumen;
                foreach (var impuesto in groups)
                {
                    impuestoResumen = new ImpuestoResumenInfo();
                    impuestoResumen.IdImpuesto = impuesto.IdImpuesto;
                    // The tax object is taken from the group's first line; every line in the group
                    // shares that Identity.
                    impuestoResumen.Impuesto = impuesto.Details.First().Impuesto;
                    impuestoResumen.TipoAplicacion = impuesto.TipoAplicacion;
                    impuestoResumen.Importe = impuesto.Importe;
                    lresults.Add(impuestoResumen);
                }
                return lresults;
            }
        }
        public GastoInfo()
        {
            this.TipoBeneficiario       = string.Empty;
            this.IdCuentaPorCobrar      = string.Empty;
            this.IdDocumentoRef         = string.Empty;
            this.Observaciones          = string.Empty;
            // Unset dates default to 1900-01-01, and GastoTipo and both lists are created so the
            // derived properties can be read on a new instance.
            this.FechaCuentaPorCobrar   = new DateTime(1900, 1, 1);
            this.FechaDocumentoRef      = new DateTime(1900, 1, 1);
            this.FechaPresupuesto       = new DateTime(1900, 1, 1);
            this.GastoTipo              = new GastoTipoInfo();
            this.Comprobantes           = new List<GastoComprobanteItem>();
            this.CuentasPorPagar        = new List<GastoCuentaPorPagar>();
        }
    }

}
