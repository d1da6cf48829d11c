/*
 * Binds CatalogController to the Dispositivo facade, service and info types at
 * api/mantenimiento/dispositivos. It declares no actions of its own.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

namespace Miratix.Web.Controllers.Mantenimiento
{
    [Route("api/mantenimiento/dispositivos")]
    public class DispositivosController : CatalogController<DispositivoFacade, DispositivoService, DispositivoInfo>
    {
        public DispositivosController() : base(new DispositivoFacade()) { }
    }
}
