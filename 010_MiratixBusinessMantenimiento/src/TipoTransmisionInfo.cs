/*
 * Catalog record for TipoTransmisionService, holding Nombre (set to an empty string on
 * construction) and IdCuenta.
 */
using Miratix.Kernel.Business;


namespace Miratix.Business.Mantenimiento
{
    public class TipoTransmisionInfo : CatalogInfo
    {
        public TipoTransmisionInfo()
        {
            this.Nombre = string.Empty;
        }

        #region "Propiedades de Informacion"

        public string Nombre { get; set; }
        public int IdCuenta { get; set; }
        #endregion
    }
}
