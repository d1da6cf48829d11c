/*
 * Publishes the ConceptoAdamInfo catalog at api/rh/conceptos-adam with only the actions inherited
 * from CatalogController and a ConceptoAdamFacade.
 */
using Miratix.Business.RH;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/conceptos-adam")]
    public class ConceptosAdamController : CatalogController<ConceptoAdamFacade, ConceptoAdamService, ConceptoAdamInfo>
    {
        public ConceptosAdamController() : base(new ConceptoAdamFacade())
        {
        }
    }
}
