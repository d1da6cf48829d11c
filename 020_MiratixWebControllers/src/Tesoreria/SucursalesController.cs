/*
 * Exposes the CatalogController endpoints for sucursales at api/tesoreria/sucursales using a new
 * SucursalFacade, with nothing added.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Web.Controllers.Kernel;
using Miratix.Business.Tesoreria;

namespace Miratix.Web.Controllers.Tesoreria
{
    [Route("api/tesoreria/sucursales")]
    public class SucursalesController : CatalogController<SucursalFacade, SucursalService, SucursalInfo>
    {
        public SucursalesController() : base(new SucursalFacade()) { }
    }
}
