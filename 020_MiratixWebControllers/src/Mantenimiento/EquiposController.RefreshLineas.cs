/*
 * Adds a refresh-lineas POST action to the partial equipment controller, which asks the facade to
 * refresh lines for one branch.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Mantenimiento
{
    public sealed partial class EquiposController : CatalogController<EquipoFacade, EquipoService, EquipoInfo>
    {
        [HttpPost]
        [Route("refresh-lineas")]
        public void RefreshLinea(int idSucursal)
        {
            // There is no try block, so facade errors propagate out of the action.
            Facade.RefreshLinea(SessionID, idSucursal);
        }


    }
}
