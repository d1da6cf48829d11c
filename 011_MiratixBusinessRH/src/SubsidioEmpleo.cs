/*
 * An employment subsidy bracket for a company, with lower and upper limits and a Subsidio amount,
 * as returned by the facade's GetSubsidioEmpleo. SubsidioDiario holds another instance of this
 * type and starts null.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
    [JsonObject(MemberSerialization.OptOut)]
    public class SubsidioEmpleo
    {
        public int IdSubsidioEmpleo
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

        public decimal Subsidio
        {
            get; set;
        }

        public SubsidioEmpleo SubsidioDiario
        {
            get; set;
        }
    }
}
