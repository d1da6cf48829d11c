/*
 * Publishes the ConceptosFichas catalog with only inherited actions. Its prefix is
 * api/miratix.business.rh/conceptos-fichas, not the api/rh prefix the neighbouring controllers
 * use.
 */
using Miratix.Business.RH;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/miratix.business.rh/conceptos-fichas")]
    public class ConceptosFichasController : CatalogController<ConceptosFichasFacade, ConceptosFichasService, ConceptosFichasInfo>
    {
        public ConceptosFichasController() : base(new ConceptosFichasFacade())
        {
        }


    }
}
