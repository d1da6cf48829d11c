/*
 * Exposes SucursalInfo records as a catalog, with no actions beyond its base; the Route attribute
 * is written fully qualified.
 */
using Miratix.Business.Compras;
using Miratix.Web.Controllers.Kernel;

namespace Miratix.Web.Controllers.Compras
{
    [Microsoft.AspNetCore.Mvc.Route("api/compras/sucursales")]
    public class SucursalesController : CatalogController<SucursalFacade, SucursalService, SucursalInfo>
    {
        public SucursalesController() : base(new SucursalFacade())
        {
        }
    }
}
