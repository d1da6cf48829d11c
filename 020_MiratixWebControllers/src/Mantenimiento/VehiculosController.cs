/*
 * Binds the generic CatalogController to VehiculoFacade under api/mantenimiento/vehiculos; it adds
 * no actions, so every endpoint it serves comes from the base class.
 */
using Miratix.Business;
using Miratix.Business.Contabilidad;
using Miratix.Business.Mantenimiento;
using Microsoft.AspNetCore.Mvc;
using Miratix.Web.Controllers.Kernel;

namespace Miratix.Web.Controllers.Mantenimiento
{
    [Route("api/mantenimiento/vehiculos")]
    public class VehiculosController : CatalogController<VehiculoFacade, VehiculoService, VehiculoInfo>
    {
        public VehiculosController()
            : base(new VehiculoFacade())
        {
            
        }      
    }
}
