/*
 * Exposes capture types only through the generic CatalogController operations, backed by a
 * TipoCapturaFacade passed to the base constructor.
 */
using Microsoft.AspNetCore.Mvc;
using Miratix.Business.Distribucion;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/tipos-capturas")]
    public class TiposCapturasController : CatalogController<TipoCapturaFacade, TipoCapturaService, TipoCapturaInfo>
    {
        public TiposCapturasController()
            : base(new TipoCapturaFacade())
        { }
    }
}
