/*
 * Binds CatalogController to the GrupoEquiposIndustriales facade, service and info types at
 * api/mantenimiento/equipos-industriales-grupos. It declares no actions of its own.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

namespace Miratix.Web.Controllers.Mantenimiento
{
    [Route("api/mantenimiento/equipos-industriales-grupos")]
    public class EquiposIndustrialesGruposController : CatalogController<GrupoEquiposIndustrialesFacade, GrupoEquiposIndustrialesService, GrupoEquiposIndustrialesInfo>
    {
        public EquiposIndustrialesGruposController() : base(new GrupoEquiposIndustrialesFacade()) { }
    }
}
