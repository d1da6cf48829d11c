/*
 * Catalog entry for a refrigerator group that carries equipment group, sub-brand and account ids.
 * Its GrupoEquiposInfo is created in the constructor and can be set on deserialization through
 * JsonProperty.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
    [JsonObject(MemberSerialization.OptOut)]
    public class GrupoRefrigeradoresInfo : CatalogInfo
    {
        #region Propiedades
        public int IdEquipoGrupo { get; set; }
        public int IdSubMarca { get; set; }
        public int IdCuenta { get; set; }
        [JsonProperty()]
        public GrupoEquiposInfo GrupoEquipos { get; internal set; }
        #endregion

        #region Constructor
        public GrupoRefrigeradoresInfo()
        {
            GrupoEquipos = new GrupoEquiposInfo();
        }
        #endregion
    }
}
