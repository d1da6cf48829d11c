/*
 * Exposes TipoEvento catalog endpoints at api/rh/tipos-eventos, all inherited from
 * CatalogController and bound to a new TipoEventoFacade.
 */
using Miratix.Business.RH;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/tipos-eventos")]
    public class TiposEventosController : CatalogController<TipoEventoFacade, TipoEventoService, TipoEventoInfo>
    {
        public TiposEventosController() : base(new TipoEventoFacade())
        {
        }
    }
}
