/*
 * Publishes the generic catalog actions for analytic parameters at api/analytic/parameters, with
 * no actions of its own.
 */
using Miratix.Business.Analytic;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Security;
using Newtonsoft.Json.Linq;
using Miratix.Kernel;
using ParameterInfo = Miratix.Business.Analytic.ParameterInfo;

namespace Miratix.Web.Controllers.Analytic
{
    [Route("api/analytic/parameters")]
    public class ParametersController : Kernel.CatalogController<ParameterFacade, ParameterService, ParameterInfo>
    {
        /// <summary>
        /// Hands the base a ParameterFacade as its facade instance.
        /// </summary>
        public ParametersController()
            :base(new ParameterFacade())
        {
        }
    }
}
