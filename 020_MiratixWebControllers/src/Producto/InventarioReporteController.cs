/*
 * Serves inventory report data at api/mantenimiento/reportes/inventario by passing the request's
 * InventarioReporteInfo to the facade.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System.Data;

namespace Miratix.Web.Controllers.Producto
{
    [Route("api/mantenimiento/reportes/inventario")]
    public sealed class InventarioReporteController : ReportController<InventarioReporteInfo, InventarioReporteFacade, InventarioReporteService>
    {
        public InventarioReporteController() : base(new InventarioReporteFacade()) { }

        [HttpGet]
        [Route("get-reporte")]
        public DataTable GetReporte(InventarioReporteInfo info)
        {
            // There is no try block here, so any facade exception leaves the action directly
            // instead of going through HandleException.
            System.Data.DataTable t = Facade.GetReporte(SessionID, info);
            
            return t;
        }
    }
}
