/*
 * Catalog entry for an industrial equipment group with equipment group, sub-brand and account ids.
 * The constructor creates the embedded GrupoEquiposInfo, and JsonProperty still lets Json.NET use
 * its internal setter.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
    [JsonObject(MemberSerialization.OptOut)]
    public class GrupoEquiposIndustrialesInfo : CatalogInfo
    {
        #region Constructor
        public GrupoEquiposIndustrialesInfo()
        {
            GrupoEquipos = new GrupoEquiposInfo();
        }
        #endregion

        #region Propiedades
        public int IdEquipoGrupo { get; set; }
        public int IdSubMarca { get; set; }
        public int IdCuenta { get; set; }
        [JsonProperty()]
        public GrupoEquiposInfo GrupoEquipos { get; internal set; }
        #endregion
    }
}
