// Sustituye al servidor de Reporting Services (un renderizador: no se reconstruye) al que Miratix.Kernel.Reports.ReportService
// pide los informes por su acceso por URL (GET ?<ruta del informe>&rs:Command=Render&rs:Format=<formato>&<parámetro>=<valor>...,
// ver stubs/Microsoft.Reporting.WinForms). No tiene los informes publicados ni sus consultas: contesta cada petición con la
// representación simple del sustituto de LocalReport (la ruta del informe y los parámetros recibidos): un PDF de texto para
// "PDF", texto separado por tabuladores para otro formato. Uso: ReportServer [--port N] (o MIRATIX_REPORTES_PORT; 14350 por
// omisión). Escucha sólo en 127.0.0.1.
using System;
using System.Collections.Specialized;
using System.Net;
using Microsoft.Reporting.WebForms;

namespace ReportServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = int.Parse(Environment.GetEnvironmentVariable("MIRATIX_REPORTES_PORT") ?? "14350");
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Sustituto de Reporting Services escuchando en 127.0.0.1:" + port);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    Atender(ctx.Request.QueryString, ctx.Response);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    ctx.Response.StatusCode = 500;
                }
                finally
                {
                    ctx.Response.Close();
                }
            }
        }

        private static void Atender(NameValueCollection query, HttpListenerResponse response)
        {
            // La ruta del informe es el primer elemento de la consulta, sin nombre.
            string ruta = query.GetValues(null)?[0];
            if (string.IsNullOrEmpty(ruta) || query["rs:Command"] != "Render")
            {
                response.StatusCode = 400;
                return;
            }
            using (var informe = new LocalReport { ReportPath = ruta })
            {
                informe.SetParameters(new ReportParameter("Informe", ruta));
                foreach (string nombre in query.AllKeys)
                    if (nombre != null && !nombre.StartsWith("rs:"))
                        informe.SetParameters(new ReportParameter(nombre, string.Join(", ", query.GetValues(nombre))));
                byte[] contenido = informe.Render(query["rs:Format"] ?? "PDF", null, out string mimeType, out string encoding,
                    out string extension, out string[] streams, out Warning[] warnings);
                response.ContentType = mimeType + (encoding != null ? "; charset=" + encoding : "");
                response.OutputStream.Write(contenido, 0, contenido.Length);
            }
        }
    }
}
