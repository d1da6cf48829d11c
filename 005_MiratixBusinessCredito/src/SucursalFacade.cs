using Miratix.Kernel.Business;
using Miratix.Data;


namespace Miratix.Business.Credito
{
    /// <summary>
    /// Implementación del Facades sobre Sucursal
    /// </summary>
    public class SucursalFacade : CatalogFacade<SucursalInfo, SucursalService>
    {
        /// <summary>
        /// Adds nothing to CatalogFacade; every operation comes from the base working on a
        /// SucursalService.
        /// </summary>
        public SucursalFacade()
            : base(new SucursalService())
        {
        }
    }
}
