/*
 * Binds the generic CatalogController to GrupoVehiculosFacade under
 * api/mantenimiento/vehiculosgrupos; it adds no actions, so every endpoint comes from the base
 * class.
 */
using Miratix.Business;
using Miratix.Business.Mantenimiento;
using Microsoft.AspNetCore.Mvc;
using Miratix.Web.Controllers.Kernel;

namespace Miratix.Web.Controllers.Mantenimiento
{
    [Route("api/mantenimiento/vehiculosgrupos")]
    public class VehiculosGruposController : CatalogController<GrupoVehiculosFacade, GrupoVehiculosService, GrupoVehiculosInfo>
    {
        public VehiculosGruposController()
            : base(new GrupoVehiculosFacade())
        {
            
        }
    }
}
