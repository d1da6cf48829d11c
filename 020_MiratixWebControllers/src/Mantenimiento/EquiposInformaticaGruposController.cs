/*
 * Binds CatalogController to the EquipoInformaticaGrupo facade, service and info types at
 * api/mantenimiento/equipos-informatica-grupos. It declares no actions of its own.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

namespace Miratix.Web.Controllers.Mantenimiento
{
    [Route("api/mantenimiento/equipos-informatica-grupos")]
    public class EquiposInformaticaGruposController : CatalogController<EquipoInformaticaGrupoFacade, EquipoInformaticaGrupoService, EquipoInformaticaGrupoInfo>
    {
        public EquiposInformaticaGruposController() : base(new EquipoInformaticaGrupoFacade()) { }
    }
}
