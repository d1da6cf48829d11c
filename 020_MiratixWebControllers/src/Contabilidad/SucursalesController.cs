/*
 * Exposes the SucursalInfo catalog at api/contabilidad/sucursales, backed by a SucursalFacade,
 * with only the operations CatalogController provides.
 */
using Microsoft.AspNetCore.Mvc;
using Miratix.Business.Contabilidad;
using Miratix.Business;

namespace Miratix.Web.Controllers.Contabilidad
{
    [Route("api/contabilidad/sucursales")]
    public class SucursalesController : Kernel.CatalogController<SucursalFacade, SucursalService, SucursalInfo>
    {
        public SucursalesController() : base(new SucursalFacade())
        {
        }
    }
}
