/*
 * Holds a payment document: header fields plus lines, from which the totals and the tax summary
 * are computed on each read instead of being stored. Total and SubTotal sum the lines not in state
 * "DELETED". The two tax totals filter the Impuestos summary by TipoAplicacion, so they also leave
 * deleted lines out. With MemberSerialization.OptOut, Json.NET serializes all public members not
 * marked to be ignored, including these computed totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Search;
using Miratix.Business.Contabilidad;
using Newtonsoft.Json;

namespace Miratix.Business.Tesoreria
{
    [JsonObject(MemberSerialization.OptOut)]
    public class PagoInfo : DocumentInfo<PagoDetail>
    {
        #region Propiedades públicas
        public int Folio { get; set; }
        [Entity("Beneficiario", typeof(BeneficiarioService), typeof(BeneficiarioInfo))]
        public int IdBeneficiario { get; set; }
        public int IdPagoTipo { get; set; }
        public int IdCaja { get; set; }
        [Entity("Chequera", typeof(ChequeraService), typeof(ChequeraInfo))]
        public int IdChequera { get; set; }
        public string IdCorte { get; set; }
        public int FolioCorte { get; set; }
        public DateTimeOffset FechaCNL { get; set; }
        /// <summary>
        /// Can only be set from inside this assembly, and the constructor leaves it null.
        /// </summary>
        public PagoTipoInfo PagoTipo { get; internal set; }
        
        public DateTimeOffset FechaCobro { get; set; }    
        public string Observaciones { get; set; }

        [Measure("Total")]
        public decimal Total
        {
            // Sums Importe over the remaining lines. Lines of 100, 50 (deleted) and 30 give 130.
            get { return Details.Where(d => d.State != "DELETED").Sum(d => d.Importe); }
        }

        [Measure("Sub total")]
        public decimal SubTotal
        {
            get { return Details.Where(d => d.State != "DELETED").Sum(d => d.SubTotal); }
        }

        [Measure("Impuestos trasladados")]
        public decimal ImpuestosTrasladados
        {
            // Each call rebuilds the whole Impuestos summary. Groups with "T" count here and
            // groups with "R" count in ImpuestosRetenidos; any other TipoAplicacion counts in
            // neither.
            get { return Impuestos.Where(i => i.TipoAplicacion == "T").Sum(i => i.Importe); }
        }

        [Measure("Impuestos retenidos")]
        public decimal ImpuestosRetenidos
        {
            get { return Impuestos.Where(i => i.TipoAplicacion == "R").Sum(i => i.Importe); }
        }

        /// <summary>
        /// Rebuilt on every get, so adding to the returned list has no effect. Line taxes are
        /// grouped by tax identity plus TipoAplicacion, e.g. two lines with the same tax "T" of 16
        /// and 8 give one entry of 24. As in Total, lines in state "DELETED" are left out
        /// here.
        /// </summary>
        public List<ImpuestoResumenInfo> Impuestos
        {
            get
            {
                List<ImpuestoResumenInfo> list = new List<ImpuestoResumenInfo>();
                var result =
                    from d in Details
                    where d.State != "DELETED"
                    from i in d.Impuestos
                    let k = new { i.Impuesto, i.TipoAplicacion, i.Importe }
                    group k by new { IdImpuesto = k.Impuesto.Identity, k.TipoAplicacion } 
                    into g 
                    select new { g.Key.IdImpuesto, g.Key.TipoAplicacion, Importe = g.Sum(x => x.Importe), Details = g.ToList() };

            
                foreach (var item in result)
                {
                    ImpuestoResumenInfo imp = new ImpuestoResumenInfo();
                    imp.IdImpuesto = item.IdImpuesto;
                    // IdImpuesto comes from the group key, while the Impuesto object is taken from
                    // the group's first entry.
                    imp.Impuesto = item.Details.First().Impuesto;
                    imp.TipoAplicacion = item.TipoAplicacion;
                    imp.Importe = item.Importe;
                    list.Add(imp);
                }

                return list;
            }
        }
        
        public DivisaInfo Divisa { get; internal set; }

        public int IdDivisa { get; set; }

        public decimal TipoCambio { get; set; }
                        
        #endregion Propiedades públicas
        
        #region Constructor
        /// <summary>
        /// Starts IdCorte and Observaciones as empty strings rather than null, FechaAfectacion at
        /// the default DateTimeOffset value, and Divisa as an empty DivisaInfo.
        /// </summary>
        public PagoInfo()
        {
            IdCorte = string.Empty;
            Observaciones = string.Empty;
            this.FechaAfectacion = new DateTimeOffset();
            Divisa = new DivisaInfo();
        }
        #endregion Constructor
        
    }
}
