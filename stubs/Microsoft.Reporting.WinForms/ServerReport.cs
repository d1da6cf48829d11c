// Sustituto de Microsoft.Reporting.WinForms.ServerReport/ReportParameter/Warning (ReportViewer, no servido).
// Pide el informe al servidor de Reporting Services por su acceso por URL (rs:Command=Render); la URL del servidor
// la da la configuración (System/Reports:ReportServerUrl). Sólo los miembros que llama Miratix.Kernel.Reports.ReportService.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net.Http;
using System.Text;

namespace Microsoft.Reporting.WinForms
{
    public class ReportParameter
    {
        public string Name { get; set; }

        public StringCollection Values { get; } = new StringCollection();
    }

    public class Warning
    {
        public string Message { get; set; }
    }

    public class ServerReport
    {
        private ReportParameter[] parameters = new ReportParameter[0];

        public Uri ReportServerUrl { get; set; }

        public string ReportPath { get; set; }

        /// <summary>
        /// Milisegundos
        /// </summary>
        public int Timeout { get; set; } = 600000;

        /// <summary>
        /// The parameters are only stored and first reach the server inside the Render URL, so a
        /// bad name or value shows up there as an HTTP error, while the real ServerReport validates
        /// them with the server here and throws.
        /// </summary>
        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            this.parameters = new List<ReportParameter>(parameters).ToArray();
        }

        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding,
            out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            StringBuilder url = new StringBuilder(this.ReportServerUrl.ToString().TrimEnd('/'));
            url.Append("?").Append(Uri.EscapeDataString(this.ReportPath ?? String.Empty));
            url.Append("&rs:Command=Render&rs:Format=").Append(Uri.EscapeDataString(format));
            foreach (ReportParameter p in this.parameters)
                foreach (string v in p.Values)
                    url.Append("&").Append(Uri.EscapeDataString(p.Name)).Append("=").Append(Uri.EscapeDataString(v ?? String.Empty));

            using (HttpClient client = new HttpClient(new HttpClientHandler { UseDefaultCredentials = true }))
            {
                client.Timeout = TimeSpan.FromMilliseconds(this.Timeout);
                using (HttpResponseMessage response = client.GetAsync(url.ToString()).GetAwaiter().GetResult())
                {
                    response.EnsureSuccessStatusCode();
                    byte[] content = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    mimeType = response.Content.Headers.ContentType?.MediaType ?? String.Empty;
                    encoding = response.Content.Headers.ContentType?.CharSet ?? String.Empty;
                    // The extension comes from the fixed table in Extension, with html for any
                    // unknown format, instead of from the server as in the real ServerReport, and
                    // warnings are always empty.
                    fileNameExtension = Extension(format);
                    streams = new string[0];
                    warnings = new Warning[0];
                    return content;
                }
            }
        }

        private static string Extension(string format)
        {
            switch ((format ?? String.Empty).ToUpperInvariant())
            {
                case "PDF": return "pdf";
                case "EXCEL": return "xls";
                case "EXCELOPENXML": return "xlsx";
                case "WORD": return "doc";
                case "WORDOPENXML": return "docx";
                case "IMAGE": return "tif";
                case "CSV": return "csv";
                case "XML": return "xml";
                case "MHTML": return "mhtml";
                default: return "html";
            }
        }
    }
}
