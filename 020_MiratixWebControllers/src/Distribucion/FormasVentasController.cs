/*
 * Registers the FormaVenta hierarchy at api/distribucion/formas-ventas with only the inherited
 * hierarchy actions, backed by a new FormaVentaFacade.
 */
using Miratix.Business.Distribucion;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/formas-ventas")]
    public class FormasVentasController : HierarchyController<FormaVentaFacade, FormaVentaService, FormaVentaInfo>
    {
        public FormasVentasController() : base(new FormaVentaFacade()) { }
    }
}
