/*
 * Exposes TipoIncidencia catalog endpoints at api/rh/tipos-incidencias, all inherited from
 * CatalogController and bound to a new TipoIncidenciaFacade.
 */
using Miratix.Business.RH;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/tipos-incidencias")]
    public class TiposIncidenciasController : CatalogController<TipoIncidenciaFacade, TipoIncidenciaService,
        TipoIncidenciaInfo>
    {
        public TiposIncidenciasController() : base(new TipoIncidenciaFacade())
        {
        }
    }
}
