/*
 * Exposes vales as documents through DocumentController alone, with a ValeFacade passed to the
 * base constructor.
 */
using Microsoft.AspNetCore.Mvc;
using Miratix.Business.Distribucion;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/vales")]
    public class ValesController : DocumentController<ValeInfo, ValeDetail, ValeService, ValeFacade>
    {
        public ValesController()
            :base(new ValeFacade())
        { }
    }
}
