// Sustituye a los servicios de fuera que usa el CFDI de Contabilidad (004) y que aquí no se pueden tener:
// - PAC Digibox (PAC_Digibox.cs con Digibox/*): AutenticarBasico, TimbrarXML, CancelarCSD, ObtenerPeticionesPendientes,
//   ProcesarRespuestaAceptacionRechazo y la consulta de RFC inscrito (GET /digibox/rfc/{rfc}?token=).
// - PAC Formas Digitales (PAC_FormasDigitales.cs con FormasDigitales/*): Autenticar, Timbrar y Cancelacion_1.
// - Consulta de estado de CFDI del SAT (SAT/ConsultaCFDIService.cs), por https: el cliente exige seguridad de transporte.
// - Recepción de CFD de Dalvolio (Dalvolio/wseDocRecibo.cs).
// - Lista de contribuyentes del artículo 69-B (EFO) que descarga JobEFODownloader (GET /Listado_Completo_69-B.csv).
// Escucha sólo en 127.0.0.1: http en "Puerto" y https en "PuertoTls" (appsettings.json, o --Puerto N en la línea de
// órdenes). El estado (certificado y llave propios, UUID timbrados y cancelados, CFD recibidos) queda en "Datos".
using System;
using System.IO;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace Timbrado
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory
            });
            IConfiguration cfg = builder.Configuration;
            int puerto = cfg.GetValue("Puerto", 14301);
            int puertoTls = cfg.GetValue("PuertoTls", 14300);
            string datos = cfg["Datos"] ?? Path.Combine(Path.GetTempPath(), "miratix-timbrado-" + puerto);

            var registro = new Registro(datos, cfg["RfcProvCertif"] ?? "MTS010101AB1", cfg.GetValue("MontoConAceptacion", 5000M));
            var servicios = new Servicios(registro, cfg["Usuario"] ?? "miratix", cfg["Password"] ?? "miratix");

            builder.WebHost.ConfigureKestrel(k =>
            {
                k.Listen(IPAddress.Loopback, puerto);
                k.Listen(IPAddress.Loopback, puertoTls, l => l.UseHttps(registro.Certificado));
            });
            WebApplication app = builder.Build();

            app.MapGet("/Listado_Completo_69-B.csv", () =>
                Results.File(Path.Combine(AppContext.BaseDirectory, "Listado_Completo_69-B.csv"), "text/csv; charset=utf-8"));
            app.MapGet("/digibox/rfc/{rfc}", (string rfc, string token) => servicios.ConsultaRfc(rfc, token));
            app.MapPost("/{**ruta}", servicios.Atender);
            Console.WriteLine("Sustituto de timbrado en http://127.0.0.1:" + puerto + " y https://127.0.0.1:" + puertoTls + " (datos en " + datos + ")");
            app.Run();
        }
    }
}
