/*
 * Catalog record holding Nombre and IdCuenta, with Nombre set to an empty string on construction
 * so a new instance has no null there.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    public class TipoCombustibleInfo : CatalogInfo
    {
        public TipoCombustibleInfo()
        {
            this.Nombre = string.Empty;
        }

        #region "Propiedades de Informacion"

        public string Nombre { get; set; }
        public int IdCuenta { get; set; }
        #endregion
    }
}
