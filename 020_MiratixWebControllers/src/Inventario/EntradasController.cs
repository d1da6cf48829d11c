/*
 * Exposes inventory entries only through the document operations inherited from
 * DocumentController, backed by an EntradaFacade.
 */
using Miratix.Business.Inventario;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Inventario
{
    [Route("api/inventario/entradas")]
    public class EntradasController : DocumentController<EntradaInfo, EntradaDetail, EntradaService, EntradaFacade>
    {
        public EntradasController() : base(new EntradaFacade()) { }
    }
}
