/*
 * Binds CatalogController to the GrupoEquipos facade, service and info types at
 * api/mantenimiento/equipos-grupos. It declares no actions of its own.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

namespace Miratix.Web.Controllers.Mantenimiento
{
    [Route("api/mantenimiento/equipos-grupos")]
    public class EquiposGruposController : CatalogController<GrupoEquiposFacade, GrupoEquiposService, GrupoEquiposInfo>
    {
        public EquiposGruposController() : base(new GrupoEquiposFacade()) { }
    }
}
