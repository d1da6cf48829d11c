/*
 * Registers the branch catalog at api/distribucion/sucursales, offering only the inherited catalog
 * actions over a new SucursalFacade.
 */
using Miratix.Business.Distribucion;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/sucursales")]
    public class SucursalesController : CatalogController<SucursalFacade, SucursalService, SucursalInfo>
    {
        public SucursalesController() : base(new SucursalFacade()) { }
    }
}
