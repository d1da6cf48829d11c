/*
 * Serves the operator catalog under the notification route, backed by a new OperadorFacade and
 * adding no actions of its own.
 */
using Miratix.Kernel.General;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.General
{
    [Route("api/kernel/notification/operadores")]
    public class OperadoresController : CatalogController<OperadorFacade, OperadorService, OperadorInfo>
    {
        public OperadoresController() : base(new OperadorFacade())
        { }
    }
}
