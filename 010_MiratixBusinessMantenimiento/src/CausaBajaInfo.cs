/*
 * Catalog entry for a CausaBaja with a name, a description and an IdEquipoGrupo. The constructor
 * sets both strings to empty, and IdEquipoGrupo stays 0 until it is assigned.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    public class CausaBajaInfo : CatalogInfo
    {
        #region Propiedades
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public int IdEquipoGrupo { get; set; }
        #endregion

        #region Constructor
        public CausaBajaInfo()
        {
            Nombre = string.Empty;
            Descripcion = string.Empty;
        }
        #endregion
    }
}
