/*
 * Exposes crew member types only through the inherited CatalogController operations, with a
 * TripulanteTipoFacade passed to the base constructor.
 */
using Microsoft.AspNetCore.Mvc;
using Miratix.Business.Distribucion;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/tripulantes-tipos")]
    public class TripulantesTiposController : CatalogController<TripulanteTipoFacade, TripulanteTipoService, TripulanteTipoInfo>
    {
        public TripulantesTiposController()
            :base(new TripulanteTipoFacade())
        { }
    }
}
