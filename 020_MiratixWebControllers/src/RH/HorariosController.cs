/*
 * Maps api/rh/horarios to the inherited catalog actions over HorarioInfo, using the HorarioFacade
 * created once in the constructor, and adds nothing else.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/horarios")]
    public class HorariosController : CatalogController<HorarioFacade, HorarioService, HorarioInfo>
    {
        public HorariosController() 
            : base(new HorarioFacade())
        {
        }
    }
}
