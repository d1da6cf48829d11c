/*
 * Binds CatalogController to the DispositivoGrupo facade, service and info types at
 * api/mantenimiento/dispositivos-grupos. It declares no actions of its own.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

namespace Miratix.Web.Controllers.Mantenimiento
{
    [Route("api/mantenimiento/dispositivos-grupos")]
    public class DispositivosGruposController : CatalogController<DispositivoGrupoFacade, DispositivoGrupoService, DispositivoGrupoInfo>
    {
        public DispositivosGruposController() : base(new DispositivoGrupoFacade()) { }
    }
}
