/*
 * Exposes Adelanto documents at api/compras/adelantos. Every endpoint comes from the generic
 * DocumentController, which this class only binds to a new AdelantoFacade.
 */
using Miratix.Business.Compras;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/adelantos")]
    public class AdelantosController : DocumentController<AdelantoInfo, AdelantoDetail, AdelantoService, AdelantoFacade>
    {
        public AdelantosController() : base(new AdelantoFacade())
        {
        }
    }
}
