/*
 * Exposes Plaza catalog endpoints at api/rh/plazas, all inherited from CatalogController and bound
 * here to a new PlazaFacade.
 */
using Miratix.Business.RH;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/plazas")]
    public class PlazasController : CatalogController<PlazaFacade, PlazaService, PlazaInfo>
    {
        public PlazasController() : base(new PlazaFacade())
        {
        }
    }
}
