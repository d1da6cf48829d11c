/*
 * Exposes requisitions under a fixed route, adding no actions beyond those of its document base
 * class.
 */
using Miratix.Business.Compras;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/requisiciones")]
    public class RequisicionesController : DocumentController<RequisicionInfo, RequisicionDetail, RequisicionService, RequisicionFacade>
    {
        public RequisicionesController() : base(new RequisicionFacade())
        {
        }
    }
}
