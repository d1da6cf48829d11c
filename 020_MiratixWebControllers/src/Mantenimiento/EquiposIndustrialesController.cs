/*
 * Binds CatalogController to the EquipoIndustrial facade, service and info types at
 * api/mantenimiento/equiposindustriales. It declares no actions of its own.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Mantenimiento
{
    [Route("api/mantenimiento/equiposindustriales")]
    public class EquiposIndustrialesController : CatalogController<EquipoIndustrialFacade, EquipoIndustrialService, EquipoIndustrialInfo>
    {
        public EquiposIndustrialesController() : base(new EquipoIndustrialFacade()) { }
    }
}
