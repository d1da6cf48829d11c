/*
 * Describes a tire model for an equipment group and sub-brand. Type is text; width, height, rim
 * diameter, load index, load limit and maximum pressure are integers; minimum and maximum depth
 * are decimals; and there is an account. The constructor sets Tipo to empty and creates
 * GrupoEquipos.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    public class LlantaModeloInfo : CatalogInfo
    {
        #region Propiedades
        public int IdEquipoGrupo { get; set; }
        public int IdSubMarca { get; set; }
        public string Tipo { get; set; }
        public int Ancho { get; set; }
        public int Alto { get; set; }
        public int DiametroRin { get; set; }
        public int IndiceCarga { get; set; }
        public int LimiteCarga { get; set; }
        public int PresionMax { get; set; }
        public decimal ProfundidadMin { get; set; }
        public decimal ProfundidadMax { get; set; }
        public int IdCuenta { get; set; }
        [Newtonsoft.Json.JsonProperty()]
        public GrupoEquiposInfo GrupoEquipos { get; internal set; }
        #endregion

        #region Constructor
        public LlantaModeloInfo()
        {
            Tipo = string.Empty;
            GrupoEquipos = new GrupoEquiposInfo();
        }
        #endregion
    }
}
