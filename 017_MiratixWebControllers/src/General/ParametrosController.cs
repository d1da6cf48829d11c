/*
 * Serves the parameter catalog at api/kernel/general/parametros, backed by a new ParametroFacade
 * and adding no actions of its own.
 */
using Miratix.Kernel.General;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.General
{
    [Route("api/kernel/general/parametros")]
    public class ParametrosController : CatalogController<ParametroFacade, ParametroService, ParametroInfo>
    {
        public ParametrosController() : base(new ParametroFacade())
        { }
    }
}
