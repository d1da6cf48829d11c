/*
 * Header of a payable document whose monetary totals are not stored but recomputed on every read
 * from its detail lines, skipping those whose State is "DELETED". Impuestos groups the lines'
 * taxes by tax identity and application type. SubTotal and Descuentos sum quantity-weighted line
 * values. Total combines them with the transferred and withheld tax sums. Nothing is cached, so
 * each read of Total runs the tax grouping twice, once for each tax sum.
 */
namespace Miratix.Business.Tesoreria
{
    using Miratix.Business.Contabilidad;
    using Miratix.Kernel.Business;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Linq;
    using System;

    /// <summary>
    /// With opt-out member serialization, every public property is written to JSON, including the
    /// computed ones such as Impuestos and Total.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class CuentaPorPagarInfo : DocumentInfo<CuentaPorPagarDetail>
    {
        public int IdBeneficiario { get; set; }
        public int IdOrigen { get; set; }
        public int IdOperacionTipo { get; set; }
        public DateTime Vencimiento { get; set; }
        public string IdDocumentoRef { get; set; }
        public DateTime FechaDocumentoRef { get; set; }
        public string IdContrareciboTit { get; set; }
        public DateTime FechaContrarecibo { get; set; }
        public int IdCFDSerie { get; set; }
        public long ReferenciaNum { get; set; }
        public string ReferenciaAlf { get; set; }
        public string UUID { get; set; }

        public List<ImpuestoResumenInfo> Impuestos
        {
            get
            {
                var impuestos = new List<Contabilidad.ImpuestoResumenInfo>();
                // Pairs each non-deleted line with each of its taxes, so a line with an empty tax
                // list contributes nothing.
                var items = from d in this.Details.Where(d => d.State != "DELETED")
                            from i in d.Impuestos
                            select new
                            {
                                d,
                                i
                            };

                // Groups by tax identity and application type, and sums the per-unit tax amount
                // times the line quantity. For example, lines with Cantidad 2 and 3 carrying the
                // same tax with Importe 10 give 2*10 + 3*10 = 50.
                var groups = from item in items
                             group new
                             {
                                 item.i.Impuesto,
                                 item.i.TipoAplicacion,
                                 item.d.Cantidad,
                                 item.i.Importe
                             } by new { IdImpuesto = item.i.Impuesto.Identity, item.i.TipoAplicacion } into g
                             select new
                             {
                                 IdImpuesto = g.Key.IdImpuesto,
                                 TipoAplicacion = g.Key.TipoAplicacion,
                                 Importe = g.Sum(x => (x.Importe * x.Cantidad)),
                                 Details = g.ToList()
                             };

                foreach (var group in groups)
                {
                    var resumen = new ImpuestoResumenInfo();
                    resumen.IdImpuesto = group.IdImpuesto;
                    // The tax object is taken from the first member of the group; a group from
                    // group-by always has at least one member, so First does not throw.
                    resumen.Impuesto = group.Details.First().Impuesto;
                    resumen.TipoAplicacion = group.TipoAplicacion;
                    resumen.Importe = group.Importe;

                    impuestos.Add(resumen);
                }

                return impuestos;
            }
        }

        public decimal SubTotal
        {
            get
            {
                // An empty or fully deleted detail list sums to 0.
                return this.Details.Where(d => d.State != "DELETED").Sum(d => d.Cantidad * d.CostoUnitario);
            }
        }

        public decimal ImpuestosTrasladados
        {
            get
            {
                // Only summaries tagged "T" count here and only "R" in ImpuestosRetenidos, so any
                // other application type affects neither sum nor Total.
                return this.Impuestos.Where(i => i.TipoAplicacion == "T").Sum(i => i.Importe);
            }
        }

        public decimal ImpuestosRetenidos
        {
            get
            {
                return this.Impuestos.Where(i => i.TipoAplicacion == "R").Sum(i => i.Importe);
            }
        }

        public decimal Descuentos
        {
            get
            {
                // The line's discount total is treated as per unit and multiplied by the quantity,
                // like the cost in SubTotal.
                return this.Details.Where(d => d.State != "DELETED").Sum(d => d.Cantidad * d.Descuentos.Total);
            }
        }

        public decimal Total
        {
            get
            {
                // Example: SubTotal 1000, Descuentos 100, transferred taxes 144 and withheld taxes
                // 50 give 900 + 144 - 50 = 994.
                return (this.SubTotal - this.Descuentos) + this.ImpuestosTrasladados - this.ImpuestosRetenidos;
            }
        }

        /// <summary>
        /// Saldo, IdDivisa and TipoCambio are plain stored values, independent of the detail lines.
        /// </summary>
        public decimal Saldo { get; set; }
        public int IdDivisa { get; set; }
        public decimal TipoCambio { get; set; }

        /// <summary>
        /// Gives the reference strings non-null values and assigns fixed defaults to UUID and
        /// FechaContrarecibo. Vencimiento and FechaDocumentoRef stay at DateTime.MinValue.
        /// </summary>
        public CuentaPorPagarInfo()
        {
            this.IdDocumentoRef = string.Empty;
            this.IdContrareciboTit = string.Empty;
            this.ReferenciaAlf = string.Empty;
            this.UUID = "0000-0000-0000-000000000000";
            this.FechaContrarecibo = new DateTime(1901, 1, 1);
        }
    }
}
