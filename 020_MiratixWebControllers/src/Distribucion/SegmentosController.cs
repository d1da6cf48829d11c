/*
 * Registers the segment catalog at api/distribucion/segmentos, offering only the inherited catalog
 * actions over a new SegmentosFacade.
 */
using Miratix.Business.Distribucion;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/segmentos")]
    public class SegmentosController : CatalogController<SegmentosFacade, SegmentosService, SegmentosInfo>
    {
        public SegmentosController() : base(new SegmentosFacade()) { }
    }
}
