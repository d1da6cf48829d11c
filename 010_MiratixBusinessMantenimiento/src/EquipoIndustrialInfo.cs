/*
 * Catalog entry tying an EquipoInfo to an account through IdEquipo and IdCuenta. The constructor
 * creates Equipo, and JsonProperty lets Json.NET set it through its internal setter.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
    [JsonObject(MemberSerialization.OptOut)]
    public class EquipoIndustrialInfo : CatalogInfo
    {
        #region Propiedades
        public int IdEquipo { get; set; }
        public int IdCuenta { get; set; }
        [JsonProperty()]
        public EquipoInfo Equipo { get; internal set; }
        #endregion

        #region Constructor
        public EquipoIndustrialInfo()
        {
            Equipo = new EquipoInfo();
        }

        #endregion
    }
}
