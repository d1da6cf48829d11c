/*
 * Exposes inventory outputs only through the document operations inherited from
 * DocumentController, backed by a SalidaFacade.
 */
using Miratix.Business.Inventario;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Inventario
{
    [Route("api/inventario/salidas")]
    public class SalidasController : DocumentController<SalidaInfo, SalidaDetail, SalidaService, SalidaFacade>
    {
        public SalidasController() : base(new SalidaFacade()) { }
    }
}
