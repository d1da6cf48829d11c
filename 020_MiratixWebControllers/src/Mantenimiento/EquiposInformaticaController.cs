/*
 * Binds CatalogController to the EquipoInformatica facade, service and info types at
 * api/mantenimiento/equipos-informatica. It declares no actions of its own.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

namespace Miratix.Web.Controllers.Mantenimiento
{
    [Route("api/mantenimiento/equipos-informatica")]
    public class EquiposInformaticaController : CatalogController<EquipoInformaticaFacade, EquipoInformaticaService, EquipoInformaticaInfo>
    {
        public EquiposInformaticaController() : base(new EquipoInformaticaFacade()) { }
    }
}
