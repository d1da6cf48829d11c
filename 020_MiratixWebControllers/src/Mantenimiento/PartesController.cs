/*
 * Registers the parts catalog at api/mantenimiento/partes with only the inherited catalog actions
 * over a new ParteFacade.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Mantenimiento
{
    [Route("api/mantenimiento/partes")]
    public sealed class PartesController : CatalogController<ParteFacade, ParteService, ParteInfo>
    {        
        public PartesController() : base(new ParteFacade()){ }
    }
}
