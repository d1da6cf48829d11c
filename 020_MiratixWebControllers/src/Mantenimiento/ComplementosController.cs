/*
 * Binds CatalogController to the Complemento facade, service and info types at
 * api/mantenimiento/complementos. It declares no actions, so everything it serves comes from the
 * base class.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

namespace Miratix.Web.Controllers.Mantenimiento
{
    [Route("api/mantenimiento/complementos")]
    public class ComplementosController : CatalogController<ComplementoFacade, ComplementoService, ComplementoInfo>
    {
        public ComplementosController() : base(new ComplementoFacade()) { }
    }
}
