/*
 * Binds CatalogController to the CausaBaja facade, service and info types at
 * api/mantenimiento/causas-bajas. It declares no actions, so everything it serves comes from the
 * base class.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

namespace Miratix.Web.Controllers.Mantenimiento
{
    [Route("api/mantenimiento/causas-bajas")]
    public class CausasBajasController : CatalogController<CausaBajaFacade, CausaBajaService, CausaBajaInfo>
    {
        public CausasBajasController() : base(new CausaBajaFacade()) { }
    }
}
