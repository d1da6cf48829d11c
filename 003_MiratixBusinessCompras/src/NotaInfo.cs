/*
 * Header of a supplier note document whose lines are NotaDetail. Total sums the lines' Importe
 * values. SubTotal is derived from Total and the two stored tax totals. Impuestos rebuilds a
 * per-tax summary from every line's taxes on each read. These three figures follow the current
 * Details list and are not stored.
 */
using Miratix.Business.Contabilidad;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Miratix.Business.Compras
{
    [JsonObject(MemberSerialization.OptOut)]
    public class NotaInfo : DocumentInfo<NotaDetail>
    {
        public int IdProveedor { get; set; }
        public string IdComprobante { get; set; }
        public DateTime FechaComprobante { get; set; }
        /// <summary>
        /// Derived backwards from the stored taxes. Example: Total 116 with 16 transferred and 0
        /// withheld taxes gives a SubTotal of 100. Note that withheld taxes are added back
        /// here.
        /// </summary>
        public decimal SubTotal { get { return Total + ImpuestosRetenidos - ImpuestosTrasladados; } }
        public decimal ImpuestosTrasladados { get; set; }
        public decimal ImpuestosRetenidos { get; set; }
        /// <summary>
        /// An empty Details list gives 0; for example, lines of 70 and 46 give 116.
        /// </summary>
        public decimal Total { get { return this.Details.Sum(i => i.Importe); } }
        public int IdDivisa { get; set; }
        public decimal TipoCambio { get; set; }
        public ComprobanteFiscalInfo Comprobante { get; set; }
        public ProveedorInfo Proveedor { get; internal set; }
        public List<ImpuestoResumenInfo> Impuestos
        {
            get
            {
                List<ImpuestoResumenInfo> lresults = new List<ImpuestoResumenInfo>();
                // Flattens the tax entries of every line into one sequence of tax, application
                // type and amount.
                var impuestos = from c in this.Details.SelectMany(d => d.Impuestos, (d, i) => new { d, i })
                                select new { c.i.Impuesto, c.i.TipoAplicacion, c.i.Importe };
                // The group key combines the tax's Identity, the tax object and the application
                // type, so one tax applied with two types yields two summary rows; amounts of 10
                // and 6 under one key give an Importe of 16.
                var groups = from g in impuestos.GroupBy(c => new { c.Impuesto.Identity, c.Impuesto, c.TipoAplicacion})
                             select new { Impuesto = g.Key.Impuesto, TipoAplicacion = g.Key.TipoAplicacion, Importe = g.Sum(x => x.Importe), Details = g.ToList() };

                ImpuestoResumenInfo impuestoResumen;
                foreach (var impuesto in groups)
                {
                    impuestoResumen = new ImpuestoResumenInfo();
                    impuestoResumen.Impuesto = impuesto.Impuesto;
                    impuestoResumen.TipoAplicacion = impuesto.TipoAplicacion;
                    impuestoResumen.Importe = impuesto.Importe;
                    lresults.Add(impuestoResumen);
                }
                return lresults;
            }
        }
        public NotaInfo()
        {
            this.IdComprobante = string.Empty;
            this.FechaComprobante = new DateTime(1901, 1, 1);
            this.Comprobante = new ComprobanteFiscalInfo();
            // After construction, Comprobante and Proveedor are empty objects, not null.
            this.Proveedor = new ProveedorInfo();
        }
    }
}
