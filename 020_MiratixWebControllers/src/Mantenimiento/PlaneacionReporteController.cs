/*
 * Serves planning report data at api/mantenimiento/reportes/planeacion on top of the generic
 * report controller. One action runs the report from a PlaneacionReporteInfo built from the
 * request. Two weekly variants take a week count and a date range and return full or compact
 * tables. All three return null if HandleException returns.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Data;

namespace Miratix.Web.Controllers.Mantenimiento
{
    [Route("api/mantenimiento/reportes/planeacion")]
    public sealed class PlaneacionReporteController : ReportController<PlaneacionReporteInfo,PlaneacionReporteFacade, PlaneacionReporteService>
    {
        public PlaneacionReporteController() : base(new PlaneacionReporteFacade()) { }

        [HttpGet]
        [Route("get-reporte")]
        public DataTable GetReporte(PlaneacionReporteInfo info)
        {
            try
            {
                return Facade.GetReporte(SessionID, info);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("get-reporte-semanal")]
        public DataTable GetReporteSemanal(byte numSemanas, DateTime fechaIni, DateTime fechaFin)
        {
            try
            {
                return Facade.GetReporteSemanal(SessionID, numSemanas, fechaIni,  fechaFin);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("get-reporte-semanal-compact")]
        public DataTable GetReporteSemanalCompact(byte numSemanas, DateTime fechaIni, DateTime fechaFin)
        {
            try
            {
                // Calls the facade's lower-case getReporteSemanalCompact with the same arguments
                // as the full weekly report.
                return Facade.getReporteSemanalCompact(SessionID, numSemanas, fechaIni, fechaFin);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}
