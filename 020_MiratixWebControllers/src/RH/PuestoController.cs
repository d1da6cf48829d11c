/*
 * Exposes Puesto endpoints at api/rh/puesto, all inherited from HierarchyController and bound here
 * to a new PuestoFacade.
 */
using Miratix.Business.RH;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/puesto")]
    public class PuestoController : HierarchyController<PuestoFacade, PuestoService, PuestoInfo>
    {
        public PuestoController() : base(new PuestoFacade())
        {
        }
    }
}
