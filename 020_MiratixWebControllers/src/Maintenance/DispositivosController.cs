/*
 * Maps dispositivo catalog routes under api/maintenance/dispositivos. The class declares no
 * actions of its own and hands CatalogController a new DispositivoFacade through its constructor.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Maintenance
{
    [Route("api/maintenance/dispositivos")]
    public class DispositivosController : CatalogController<DispositivoFacade, DispositivoService, DispositivoInfo>
    {
        public DispositivosController() : base(new DispositivoFacade())
        {
        }
    }
}
