/*
 * Describes a device group model: equipment group, sub-brand, OS id and version, memory, storage,
 * three dimensions as decimals, and an account. It embeds a GrupoEquiposInfo and holds lists of
 * group-level configuration and policy links. The constructor fills VersionOS, GrupoEquipos and
 * both lists, so none of them is null on a new instance, while the numbers stay 0.
 */
using Miratix.Kernel.Business;
using System.Collections.Generic;

namespace Miratix.Business.Mantenimiento
{
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    public class DispositivoGrupoInfo : CatalogInfo
    {
        #region Propiedades
        public int IdEquipoGrupo { get; set; }
        public int IdSubMarca { get; set; }
        public int IdSistemaOperativo { get; set; }
        public string VersionOS { get; set; }
        public decimal Memoria { get; set; }
        public decimal Almacenamiento { get; set; }
        public decimal Alto { get; set; }
        public decimal Ancho { get; set; }
        public decimal Espesor { get; set; }
        public int IdCuenta { get; set; }
        /// <summary>
        /// JsonProperty lets Json.NET assign this internal setter during deserialization.
        /// </summary>
        [Newtonsoft.Json.JsonProperty()]
        public GrupoEquiposInfo GrupoEquipos { get; internal set; }

        public List<DispositivoGrupoConfiguracionItem> Configuraciones { get; set; }
        public List<DispositivoGrupoPoliticaItem> Politicas { get; set; }
        #endregion

        #region Constructor
        public DispositivoGrupoInfo()
        {
            VersionOS = string.Empty;
            GrupoEquipos = new GrupoEquiposInfo();
            Configuraciones = new List<DispositivoGrupoConfiguracionItem>();
            Politicas = new List<DispositivoGrupoPoliticaItem>();
        }
        #endregion
    }
}
