/*
 * Serves the country catalog at api/kernel/general/paises, backed by a new PaisFacade and adding
 * no actions of its own.
 */
using Miratix.Kernel.General;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.General
{
    [Route("api/kernel/general/paises")]
    public class PaisesController : CatalogController<PaisFacade, PaisService, PaisInfo>
    {
        public PaisesController()
            : base(new PaisFacade())
        { }
    }
}
