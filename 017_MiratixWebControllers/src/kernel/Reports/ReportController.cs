/*
 * Accepts a report description in the request body and returns the report as loaded by
 * ReportFacade for the current session.
 */
using System;
using Microsoft.Reporting.WebForms;
using Miratix.Kernel.Security;
using Miratix.Kernel.Reports;

using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Kernel.Reports
{
    [Route("api/kernel/reports")]
    public class ReportController : BaseController
    {

        [HttpPost]
        [Route("load-reporte")]
        public ReporteInfo LoadReporte([FromBody]ReporteInfo reporte)
        {
            try
            {

                var fac = new ReportFacade();
                // The posted ReporteInfo goes to the facade unchanged, and whatever it returns is
                // sent back. The action returns null on failure.
                return fac.LoadReporte(this.SessionID, reporte);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}
