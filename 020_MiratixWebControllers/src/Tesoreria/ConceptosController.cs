/*
 * Serves the inherited CatalogController endpoints for conceptos at api/tesoreria/conceptos
 * through a new ConceptoFacade, with no added actions.
 */
using Miratix.Business.Tesoreria;
using Miratix.Kernel.Common;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Tesoreria
{
    [Route("api/tesoreria/conceptos")]
    public class ConceptosController : CatalogController<ConceptoFacade, ConceptoService, ConceptoInfo>
    {

        public ConceptosController()
            : base(new ConceptoFacade())
        {
        }
    }
}
