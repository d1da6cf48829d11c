/*
 * Exposes the traspaso documents only through operations inherited from DocumentController, backed
 * by a TraspasoFacade.
 */
using Miratix.Business.Inventario;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Inventario
{
    [Route("api/inventario/traspasos-tit")]
    public class TraspasosTitController : DocumentController<TraspasoInfo, TraspasoDetail, TraspasoService, TraspasoFacade>
    {
        public TraspasosTitController() : base(new TraspasoFacade()) { }
    }
}
