/*
 * Catalog record for TipoServicioService, with Nombre (empty by default) and IdCuenta.
 */
using Miratix.Kernel.Business;


namespace Miratix.Business.Mantenimiento
{
    public class TipoServicioInfo : CatalogInfo
    {
        public TipoServicioInfo()
        {
            this.Nombre = string.Empty;
        }

        #region "Propiedades de Informacion"

        public string Nombre { get; set; }
        public int IdCuenta { get; set; }
        #endregion
    }
}
