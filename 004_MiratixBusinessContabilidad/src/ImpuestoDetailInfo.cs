/*
 * One tax line: base, factor type and rate or quota, with an application type, a classification
 * and the currency's decimal count.
 */
using Newtonsoft.Json;
using System;

namespace Miratix.Business.Contabilidad
{
    public class ImpuestoDetailInfo
    {
        [JsonProperty]
        public int IdDetail { get; internal set; }
        public int DecimalesDivisa { get; set; }
        public Int32 IdImpuesto { get; set; }
        public decimal Base { get; set; }
        public String TipoFactor { get; set; }
        public decimal TasaOCuota { get; set; }
        /// <summary>
        /// Computed on every read and not rounded: Base 100 with TasaOCuota 0.16 gives 16.00.
        /// DecimalesDivisa is not applied here.
        /// </summary>
        public decimal Importe { get { return (Base * TasaOCuota); } }
        public String TipoAplicacion { get; set; }
        public String Clasificacion { get; set; }
        public ImpuestoInfo Impuesto { get; set; }

        /// <summary>
        /// The parameterless form assumes 2 currency decimals.
        /// </summary>
        public ImpuestoDetailInfo() : this(2) { }

        public ImpuestoDetailInfo(int decimalesDivisa)
        {
            // Factor and application type both default to "T" and the classification to empty,
            // unless the caller sets them later.
            TipoFactor = "T";
            TipoAplicacion = "T";
            Clasificacion = string.Empty;
            this.DecimalesDivisa = decimalesDivisa;
        }
    }
}
