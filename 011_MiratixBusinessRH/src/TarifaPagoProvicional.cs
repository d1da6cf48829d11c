/*
 * A provisional-payment rate bracket for a company, with lower and upper limits, a fixed fee and a
 * percentage. The facade returns one through GetTarifaPagoProvicional and appends a company's list
 * in LoadIngresoInformacion.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
    [JsonObject(MemberSerialization.OptOut)]
    public class TarifaPagoProvicional
    {
        public int IdTarifaPAgoProvicional
        {
            get; set;
        }

        public int IdCompania
        {
            get; set;
        }

        public decimal LimiteInferior
        {
            get; set;
        }

        public decimal LimiteSuperior
        {
            get; set;
        }

        public decimal CuotaFija
        {
            get; set;
        }

        public decimal Porcentaje
        {
            get; set;
        }
    }
}
