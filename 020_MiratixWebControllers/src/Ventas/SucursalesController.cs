/*
 * Exposes the inherited catalog actions for branches under api/ventas/sucursales, backed by a
 * SucursalFacade.
 */
using Microsoft.AspNetCore.Mvc;

using Miratix.Web.Controllers.Kernel;

using Miratix.Business.Ventas;

namespace Miratix.Web.Controllers.Ventas
{
    [Route("api/ventas/sucursales")]
    public class SucursalesController : CatalogController<SucursalFacade, SucursalService, SucursalInfo>
    {
        public SucursalesController() : base(new SucursalFacade()) { }  
    }
}
