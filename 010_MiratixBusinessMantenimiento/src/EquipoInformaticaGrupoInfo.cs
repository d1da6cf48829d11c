/*
 * Catalog entry for an EquipoInformatica group that refers to equipment group, sub-brand, type and
 * account ids. It embeds a GrupoEquiposInfo, which the constructor creates and which
 * deserialization can reach through JsonProperty.
 */
using Miratix.Kernel.Business;
using System;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
    [JsonObject(MemberSerialization.OptOut)]
    public class EquipoInformaticaGrupoInfo : CatalogInfo
    {
        #region Propiedades
        public Int32 IdEquipoGrupo { get; set; }
        public Int32 IdSubMarca { get; set; }
        public Int32 IdEquipoInformaticaTipo { get; set; }
        public Int32 IdCuenta { get; set; }
        [JsonProperty()]
        public GrupoEquiposInfo GrupoEquipos { get; internal set; }
        #endregion

        #region Constructor
        public EquipoInformaticaGrupoInfo()
        {
            GrupoEquipos = new GrupoEquiposInfo();
        }
        #endregion
    }
}
