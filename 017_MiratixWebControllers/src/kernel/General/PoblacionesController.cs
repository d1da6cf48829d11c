/*
 * Exposes the populations catalog at api/kernel/general/poblaciones with only the inherited
 * CatalogController actions over PoblacionFacade.
 */
using Miratix.Kernel.General;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Kernel.General
{
    [Route("api/kernel/general/poblaciones")]
    public class PoblacionesController : CatalogController<PoblacionFacade, PoblacionService, PoblacionInfo>
    {
        public PoblacionesController() : base(new PoblacionFacade()) { }
    }
}
