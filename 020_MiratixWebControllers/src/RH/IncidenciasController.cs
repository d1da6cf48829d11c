/*
 * Maps api/rh/incidencias to the inherited catalog actions over IncidenciaInfo, backed by the
 * IncidenciaFacade built in the constructor, and adds nothing else.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/incidencias")]
    public class IncidenciasController : CatalogController<IncidenciaFacade, IncidenciaService, IncidenciaInfo>
    {
        public IncidenciasController() 
            : base(new IncidenciaFacade())
        {
        }
    }
}
