/*
 * Renders a report on a remote reporting server and returns it as text. The server URL is read
 * from the "System/Reports" configuration section, and a ServerReport is pointed at reporte.Path.
 * Every ParametroInfo is converted into a ReportParameter before rendering in reporte.Format. The
 * rendered bytes are stored Base64-encoded in Content, together with the file extension the server
 * reports. The three constructors differ only in the connection and transaction handed to the base
 * class, and LoadReporte uses neither of them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Kernel.Security;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Custom;
using Microsoft.Reporting.WinForms;
   
namespace Miratix.Kernel.Reports
{
    public class ReportService : Service
    {
        public ReportService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base(sessionID, connection, transaction) { }

        public ReportService(Guid sessionID, IDbConnection connection)
            : base(sessionID, connection, null) { }

        public ReportService(Guid sessionID)
            : base(sessionID, null, null) { }

        public ReporteInfo LoadReporte(ReporteInfo reporte)
        {
            try
            {
                var reportUrl = Server.Configuration.GetValue("System/Reports", "ReportServerUrl");

                var reportSrv = new Microsoft.Reporting.WinForms.ServerReport();
                reportSrv.ReportServerUrl = new System.Uri(reportUrl);              
                reportSrv.ReportPath = reporte.Path;
                reportSrv.Timeout = 1400000;

                // Each ParametroInfo becomes one ReportParameter carrying all of its values. For
                // example, Name "Zona" with Values ["A","B"] sends a single two-value parameter.
                // The Values list must therefore be set on every entry.
                List<Microsoft.Reporting.WinForms.ReportParameter> parameters = new List<ReportParameter>();
                reporte.Parametros.ForEach(parameter =>
                {
                    var parametro = new Microsoft.Reporting.WinForms.ReportParameter();
                    parametro.Name = parameter.Name;
                    parametro.Values.AddRange(parameter.Values.ToArray());
                    parameters.Add(parametro);
                });

                // Parameters must be set before Render, or the report renders with its server-side
                // defaults.
                reportSrv.SetParameters(parameters.ToArray());
                string reportType = string.Empty;
                string encoding = string.Empty;
                string fileNameExtension = string.Empty;
                string[] streams;
                // Of the outputs from Render, only fileNameExtension is kept. The empty
                // device-info string leaves device settings at their defaults.
                Microsoft.Reporting.WinForms.Warning[] warnings;
                //Bytes del reporte.
                var bytes = reportSrv.Render
                    (reporte.Format, string.Empty, 
                    out reportType,
                    out encoding,
                    out fileNameExtension,
                    out streams, 
                    out warnings);
                // Base64 lets the binary output travel in a string property: 3 bytes become 4
                // characters.
                reporte.Content = Convert.ToBase64String(bytes);
                reporte.FileExtension = fileNameExtension;

                return reporte;

            }
            catch (BusinessException e)
            {
                // A BusinessException raised inside is rethrown as it is, and any other error is
                // wrapped with a report-loading message.
                throw e;
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al cargar el reporete", e);
            }


        }
    }
}
