/*
 * One insurance row of the settlement sheet, holding days, a percentage and a computed amount as
 * decimals. Only the Seguro name is preset, to an empty string.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
    [JsonObject(MemberSerialization.OptOut)]
    public class SeguroIMSS
    {
        public int IdSeguro
        {
            get; set;
        }

        public string Seguro
        {
            get; set;
        }

        public decimal Dias
        {
            get; set;
        }

        public decimal Porcentaje
        {
            get; set;
        }

        public decimal Calculo
        {
            get; set;
        }

        public SeguroIMSS()
        {
            Seguro = string.Empty;
        }
    }
}
