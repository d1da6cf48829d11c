/*
 * Publishes the CompaniaInfo catalog at api/rh/companias with only the actions inherited from
 * CatalogController, backed by a CompaniaFacade.
 */
using Miratix.Business.RH;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/companias")]
    public class CompaniasController : CatalogController<CompaniaFacade, CompaniaService, CompaniaInfo>
    {
        public CompaniasController() : base(new CompaniaFacade())
        {
        }
    }
}
