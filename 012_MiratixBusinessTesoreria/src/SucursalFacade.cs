/*
 * Gives callers Sucursal catalog operations through CatalogFacade with SucursalInfo and
 * SucursalService, adding nothing.
 */
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json;

namespace Miratix.Business.Tesoreria
{
    public class SucursalFacade : CatalogFacade<SucursalInfo, SucursalService>
    {
        public SucursalFacade()
            : base(new SucursalService())
        {
        }
    }
}
