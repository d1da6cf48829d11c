using System.ComponentModel.DataAnnotations;
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using Details = Miratix.Kernel.Business.DetailsAttribute;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Adds nothing to DocumentDetail.
    /// </summary>
    public class DepositoDetail : DocumentDetail
    {
        public DepositoDetail()
            : base()
        {

        }
    }
    /// <summary>
    /// OptOut: la API lee y escribe todos los miembros públicos (con OptIn, la sucursal, el deudor y el
    /// monto enviados se perdían al guardar).
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class DepositoInfo : DocumentInfo<DepositoDetail>
    {
        public int IdDepositoTipo { get; set; }
        public int IdDeudor { get; set; }
        public int IdGrupoDeudor { get; set; }
        public int IdCuentaBancaria { get; set; }
        public decimal Monto { get; set; }
        public string Observaciones { get; set; }
        public DepositoInfo()
            : base()
        {
            Observaciones = string.Empty;
        }
    }
}
