/*
 * Represents a contrarecibo header whose own fields are stored values. Its SubTotal, tax,
 * Descuentos and Total figures are never stored: every read recomputes them from the
 * ContrareciboDetail lines.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Miratix.Business.Tesoreria
{
    /// <summary>
    /// OptOut makes Newtonsoft.Json write every public member, including the computed totals; those
    /// have no setter, so reading JSON back cannot set them.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class ContrareciboInfo : Kernel.Business.DocumentInfo<ContrareciboDetail>
    {
        public int IdCaja { get; set; }
        public int IdBeneficiario { get; set; }
        public int IdDivisa { get; set; }
        public decimal TipoCambio { get; set; }
        public DateTime Vencimiento { get; set; }
        public string IdDocumentoRef { get; set; }
        public DateTime FechaDocumentoRef { get; set; }

        public decimal SubTotal
        {
            // Lines whose State is "DELETED" are skipped, so a removed line stops counting at
            // once. For example, subtotals 100, 50 and a deleted 30 give 150, and an empty Details
            // list gives 0.
            get { return Details.Where(d => d.State != "DELETED").Sum(d => d.SubTotal); }
        }

        public decimal ImpuestosTrasladados
        {
            get { return Details.Where(d => d.State != "DELETED").Sum(d => d.ImpuestosTrasladados); }
        }

        public decimal ImpuestosRetenidos
        {
            get { return Details.Where(d => d.State != "DELETED").Sum(d => d.ImpuestosRetenidos); }
        }

        [Measure("Descuentos")]
        public decimal Descuentos
        {
            get { return Details.Where(d => d.State != "DELETED").Sum(d => d.Descuentos); }
        }

        public decimal Total
        {
            get { return Details.Where(d => d.State != "DELETED").Sum(d => d.Total); }
        }

        public decimal TipoCambioPago { get; set; }

        public ContrareciboInfo()
        {
            // IdDocumentoRef starts empty instead of null.
            this.IdDocumentoRef = string.Empty;
        }
    }
}
