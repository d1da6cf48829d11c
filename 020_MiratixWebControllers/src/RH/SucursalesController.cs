/*
 * Exposes Sucursal catalog endpoints at api/rh/sucursales, all inherited from CatalogController
 * and bound here to a new SucursalFacade.
 */
using Microsoft.AspNetCore.Mvc;
using Miratix.Business.RH;
using Miratix.Web.Controllers.Kernel;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/sucursales")]
    public class SucursalesController : CatalogController<SucursalFacade, SucursalService, SucursalInfo>
    {
        public SucursalesController() : base(new SucursalFacade())
        {
        }
    }
}
