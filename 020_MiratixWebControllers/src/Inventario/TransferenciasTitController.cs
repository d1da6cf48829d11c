/*
 * Exposes transfer documents only through the document operations inherited from
 * DocumentController, backed by a TransferenciaFacade.
 */
using Miratix.Business.Inventario;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Inventario
{
    [Route("api/inventario/transferencias-tit")]
    public class TransferenciasTitController : DocumentController<TransferenciaInfo, TransferenciaDetail, TransferenciaService, TransferenciaFacade>
    {
        public TransferenciasTitController() : base(new TransferenciaFacade()) { }
    }
}
