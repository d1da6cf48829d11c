/*
 * Lets the presentation layer render a report. It validates the session and passes the ReporteInfo
 * to a ReportService built with the session only. It then returns the object with its content
 * filled.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.Reports
{
    public class ReportFacade : Facade
    {
       public ReporteInfo LoadReporte(Guid sesionID, ReporteInfo reporte)
        {
            ValidateSession(sesionID);

            try
            {
                // No connection is opened; LoadReporte talks to the report server and never uses
                // Connection.
                var service = new ReportService(sesionID);
                reporte = service.LoadReporte(reporte);
            }
            catch(Exception e)
            {
                HandlException(e);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(Connection);
            }

            // If rendering fails and HandlException returns, the caller gets back the ReporteInfo
            // it sent, with Content not filled.
            return reporte;
        }


    }
}
