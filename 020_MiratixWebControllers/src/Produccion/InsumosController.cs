/*
 * Binds CatalogController to the Insumo facade, service and info types at api/produccion/insumos,
 * with no actions of its own.
 */
using Miratix.Business.Produccion;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Produccion
{
    [Route("api/produccion/insumos")]
    public class InsumosController : CatalogController<InsumoFacade, InsumoService, InsumoInfo>
    {
        public InsumosController()
            : base(new InsumoFacade())
        {
        }
    }

}
