/*
 * Catalog entry for an EquipoInformatica type. It holds a Nombre that starts empty and an
 * IdCuenta.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
    [JsonObject(MemberSerialization.OptOut)]
    public class EquipoInformaticaTipoInfo : CatalogInfo
    {

        #region Propiedades
        public string Nombre { get; set; }
        public int IdCuenta { get; set; }
        #endregion

        #region Constructor
        public EquipoInformaticaTipoInfo()
        {
            Nombre = string.Empty;
        }
        #endregion
    }
}
