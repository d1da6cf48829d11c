/*
 * Exposes TipoPerDed catalog endpoints at api/rh/tipos-per-ded, all inherited from
 * CatalogController and bound to a new TipoPerDedFacade.
 */
using Miratix.Business.RH;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/tipos-per-ded")]
    public class TiposPerDedController : CatalogController<TipoPerDedFacade, TipoPerDedService, TipoPerDedInfo>
    {
        public TiposPerDedController() : base(new TipoPerDedFacade())
        {
        }
    }
}
