/*
 * Maps api/rh/periodicidad-pago to the inherited catalog actions for PeriodicidadPagoInfo, backed
 * by the PeriodicidadPagoFacade built in the constructor, and adds no actions.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/periodicidad-pago")]
    public class PeriodicidadPagoController : CatalogController<PeriodicidadPagoFacade, PeriodicidadPagoService, PeriodicidadPagoInfo>
    {
        public PeriodicidadPagoController() 
            : base(new PeriodicidadPagoFacade())
        {
        }
    }
}
