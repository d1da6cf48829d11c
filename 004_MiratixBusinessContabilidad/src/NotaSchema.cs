/*
 * Data shapes for a note document: NotaInfo holds the header, a list of NotaDetail lines and the
 * related vouchers in NotaRelaciones. Totals and tax summaries are not stored but computed on each
 * read from the detail lines not marked DELETED.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// One concept line with its amount and taxes; the constructor sets non-null defaults so taxes
    /// can be added straight away.
    /// </summary>
    public class NotaDetail : DocumentDetail
    {
        public int IdNotaConcepto { get; set; }
        public string Concepto { get; set; }
        public decimal Importe { get; set; }
        public NotaConceptoInfo NotaConcepto { get; internal set; }
        public List<ImpuestoDetailInfo> Impuestos { get; set; }

        public NotaDetail()
        {
            Concepto = string.Empty;
            Impuestos = new List<ImpuestoDetailInfo>();
            NotaConcepto = new NotaConceptoInfo();
        }
    }

    /// <summary>
    /// With OptOut, public members are serialized unless excluded, including the computed totals
    /// and tax summary.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class NotaInfo : DocumentInfo<NotaDetail>
    {
        public string Tipo { get; set; }
        public int IdContribuyente { get; set; }
        public int IdUsoCFDI { get; set; }
        public string ClaveUsoCFDI { get; internal set; }
        public int IdDivisa { get; set; }
        public decimal TipoCambio { get; set; }
        /// <summary>
        /// Works backwards from Total: Total minus transferred taxes plus withheld taxes, rounded
        /// to Divisa.Decimales with midpoints away from zero. For example, Total 116.00,
        /// transferred 16.00 and withheld 0 give 100.00.
        /// </summary>
        public decimal SubTotal { get { return decimal.Round(this.Total - this.ImpuestosTrasladados + this.ImpuestosRetenidos, this.Divisa.Decimales, MidpointRounding.AwayFromZero); } }
        /// <summary>
        /// Counts only summary entries marked "T"; the next property counts "R". A TipoAplicacion
        /// with any other value falls into neither.
        /// </summary>
        public decimal ImpuestosTrasladados { get { return Impuestos.Where(i => i.TipoAplicacion == "T").Sum(i => i.Importe); } }
        public decimal ImpuestosRetenidos { get { return Impuestos.Where(i => i.TipoAplicacion == "R").Sum(i => i.Importe); } }
        /// <summary>
        /// Lines marked DELETED are excluded here, and the Impuestos summary leaves out their taxes
        /// as well.
        /// </summary>
        public decimal Total { get { return Details.Where(d => d.State != "DELETED").Sum(d => d.Importe); } }
        public string Observaciones { get; set; }
        [Entity("Comprobante", typeof(ComprobanteFiscalService), typeof(ComprobanteFiscalInfo))]
        public string IdComprobante { get; set; }
        public DateTime FechaComprobante { get; set; }
        public string Origen { get; set; }
        public int IdFormaPago { get; set; }
        /// <summary>
        /// Rebuilt on every read by grouping the taxes of non-deleted lines on Identity, the
        /// Impuesto object and TipoAplicacion, and summing Importe. Two lines each carrying a 16.00
        /// "T" entry for the same tax yield one entry of 32.00.
        /// </summary>
        public List<ImpuestoResumenInfo> Impuestos
        {
            get
            {
                List<ImpuestoResumenInfo> impuestos = new List<ImpuestoResumenInfo>();

                var grouped = from d in Details
                              where d.State != "DELETED"
                              from i in d.Impuestos
                              group i by new { IdImpuesto = i.Impuesto.Identity, i.Impuesto, i.TipoAplicacion } into g
                              select new
                              {
                                  Impuesto = g.Key.Impuesto,
                                  TipoAplicacion = g.Key.TipoAplicacion,
                                  Importe = g.Sum(x => x.Importe),
                                  Detalle = g.ToList()
                              };

                foreach (var group in grouped)
                {
                    ImpuestoResumenInfo impuesto = new ImpuestoResumenInfo();
                    impuesto.Impuesto = group.Impuesto;
                    impuesto.TipoAplicacion = group.TipoAplicacion;
                    impuesto.Importe = group.Importe;
                    impuestos.Add(impuesto);
                }

                return impuestos;
            }
        }
        [JsonProperty]
        public List<NotaRelaciones> Relaciones { get; set; }
        public ComprobanteFiscalInfo ComprobanteBase { get; set; }
        public DivisaInfo Divisa { get; internal set; }

        /// <summary>
        /// Divisa starts as an empty object, so SubTotal can be read before Divisa is loaded,
        /// rounding with that object's Decimales.
        /// </summary>
        public NotaInfo()
        {
            Tipo = "E";
            Observaciones = string.Empty;
            ComprobanteBase = new ComprobanteFiscalInfo();
            Relaciones = new List<NotaRelaciones>();
            Divisa = new DivisaInfo();
            IdUsoCFDI = 0;
        }
    }

    /// <summary>
    /// One voucher related to the note, with issuer, receiver, Serie, Folio, UUID and total copied
    /// alongside its id.
    /// </summary>
    public class NotaRelaciones
    {
        public int IdNotaRelacion { get; set; }
        public string IdComprobanteFiscal { get; set; }
        public string RFCEmisor { get; set; }
        public string NombreEmisor { get; set; }
        public string RFCReceptor { get; set; }
        public string NombreReceptor { get; set; }
        public string Serie { get; set; }
        public long Folio { get; set; }
        public string UUID { get; set; }
        public decimal Total { get; set; }
    }
}
