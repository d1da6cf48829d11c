/*
 * Tax catalog record with range limits, a factor code and a fixed value, plus a nested
 * TipoImpuestoInfo and a static lookup from three-digit tax codes to short names.
 */
using System;

using Newtonsoft.Json;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ImpuestoInfo : CatalogInfo
    {
        /// <summary>
        /// Single-letter codes in three groups. The letters repeat across groups, with T in two and
        /// C in two, so a code means something only next to the group it came from.
        /// </summary>
        public const string FACTOR_TASA = "T";
        public const string FACTOR_COUTA = "C";
        public const string FACTOR_EXENTO = "E";

        public const string APLICACION_TRASLADO = "T";
        public const string APLICACION_RETENCION = "R";

        public const string TIPO_CALCULO_BASE = "B";
        public const string TIPO_CALCULO_CASCADA = "C";

        public ImpuestoInfo()
        {
            Nombre = string.Empty;
            TipoImpuesto = new TipoImpuestoInfo();
        }

        public string Nombre { get; set; }

        public int IdTipoImpuesto { get; set; }

        [JsonProperty]
        public TipoImpuestoInfo TipoImpuesto { get; internal set; }

        public bool Rango { get; set; }

        public decimal ValorMinimo { get; set; }

        public decimal ValorMaximo { get; set; }

        public string Factor { get; set; }

        public decimal ValorFijo { get; set; }

        public bool Traslado { get; set; }

        public bool Retencion { get; set; }

        /// <summary>
        /// Exact, case-sensitive match: "002" gives "IVA", while "2", null or any other text gives
        /// an empty string.
        /// </summary>
        public static string GetNombre(string codigo)
        {
            if (codigo == "001")
                return "ISR";
            else if (codigo == "002")
                return "IVA";
            else if (codigo == "003")
                return "IEPS";
            else
                return String.Empty;
        }
    }

}
