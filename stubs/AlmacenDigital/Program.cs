// Sustituye al almacén digital de comprobantes que usa Lorlerel.Custom (AlmacenDigital.cs con Conector.cs):
// - POST /App/Login.aspx (txtUsername, txtPassword): abre la sesión (cookie) con el usuario y la contraseña de la
//   configuración.
// - POST /App/AjaxServices.aspx/GetCompanies | SetCompany | FileUploadProgress | GetResponseMessageQueue: las empresas de
//   la configuración, la empresa de la sesión, el avance y el resultado de cada carga ({"d": ...} como ASP.NET AJAX).
// - POST /App/FileHandlerIssued.ashx (emitidos) y /App/FileHandler.ashx (recibidos), multipart con el XML: valida el
//   CFDI (estructura, timbre fiscal con el UUID del nombre del archivo, RFC de la empresa como emisor o receptor) y lo
//   guarda en la empresa; un UUID ya guardado se informa como duplicado.
// Escucha sólo en 127.0.0.1 en "Puerto" (appsettings.json, --Puerto N o MIRATIX_ALMACEN_PORT). Guarda en memoria.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace AlmacenDigital
{
    internal static class Program
    {
        private sealed class Empresa
        {
            public string GuidDSL { get; set; }
            public string Name { get; set; }
            public string RFC { get; set; }
            public ConcurrentDictionary<string, string> Comprobantes { get; } = new ConcurrentDictionary<string, string>();
        }

        private static readonly ConcurrentDictionary<string, Empresa> Sesiones = new ConcurrentDictionary<string, Empresa>();
        private static readonly ConcurrentDictionary<string, JsonObject> Cargas = new ConcurrentDictionary<string, JsonObject>();
        private static readonly XNamespace Tfd = "http://www.sat.gob.mx/TimbreFiscalDigital";

        private static void Main(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            IConfiguration cfg = builder.Configuration;
            int puerto = int.Parse(Environment.GetEnvironmentVariable("MIRATIX_ALMACEN_PORT") ?? cfg["Puerto"] ?? "14340");
            List<Empresa> empresas = cfg.GetSection("Empresas").Get<List<Empresa>>() ?? new List<Empresa>();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, puerto));
            WebApplication app = builder.Build();

            app.MapPost("/App/Login.aspx", async (HttpContext ctx) =>
            {
                IFormCollection form = await ctx.Request.ReadFormAsync();
                if (form["txtUsername"] != cfg["Usuario"] || form["txtPassword"] != cfg["Password"])
                    return Results.Text("Usuario o contraseña incorrectos", statusCode: 401);
                string sesion = Guid.NewGuid().ToString("N");
                Sesiones[sesion] = null;
                // The session id is a 32-character hex Guid, and the cookie is appended without
                // options, so it is not HttpOnly. ASP.NET's own session state issues a
                // 24-character id in an HttpOnly cookie.
                ctx.Response.Cookies.Append("ASP.NET_SessionId", sesion);
                return Results.Text("ok");
            });
            app.MapPost("/App/AjaxServices.aspx/{metodo}", async (HttpContext ctx, string metodo) =>
            {
                string sesion = ctx.Request.Cookies["ASP.NET_SessionId"];
                if (sesion == null || !Sesiones.ContainsKey(sesion))
                    return Results.Text("Sesión no iniciada", statusCode: 401);
                JsonObject datos = JsonNode.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync() is string s && s != "" ? s : "{}").AsObject();
                switch (metodo)
                {
                    case "GetCompanies":
                        return D(new JsonArray(empresas.Select(e => (JsonNode)new JsonObject { ["Name"] = e.Name, ["Path"] = "", ["GuidDSL"] = e.GuidDSL,
                            ["RFC"] = e.RFC, ["AdminPAQID"] = "" }).ToArray()));
                    case "SetCompany":
                        Empresa empresa = empresas.FirstOrDefault(e => string.Equals(e.GuidDSL, (string)datos["companyGuid"], StringComparison.OrdinalIgnoreCase));
                        if (empresa == null)
                            return Results.Text("Empresa no encontrada: " + datos["companyGuid"], statusCode: 404);
                        Sesiones[sesion] = empresa;
                        return D(true);
                    case "FileUploadProgress":
                        bool existe = Cargas.ContainsKey((string)datos["guidQueue"] ?? "");
                        return D(new JsonObject { ["ObError"] = existe ? "" : "No existe la carga", ["Result"] = new JsonObject { ["Percentage"] = existe ? 100 : 0 } }.ToJsonString());
                    case "GetResponseMessageQueue":
                        Cargas.TryGetValue((string)datos["guidQueue"] ?? "", out JsonObject resultado);
                        return D(new JsonObject { ["ObError"] = "", ["Result"] = new JsonArray(new JsonObject { ["Result"] = resultado?.ToJsonString() ?? "{}" }) }.ToJsonString());
                }
                return Results.NotFound();
            });
            app.MapPost("/App/FileHandlerIssued.ashx", (Func<HttpContext, System.Threading.Tasks.Task<IResult>>)(ctx => Cargar(ctx, true)));
            app.MapPost("/App/FileHandler.ashx", (Func<HttpContext, System.Threading.Tasks.Task<IResult>>)(ctx => Cargar(ctx, false)));
            Console.WriteLine("Sustituto del almacén digital en http://127.0.0.1:" + puerto);
            app.Run();
        }

        private static IResult D(JsonNode valor)
        {
            return Results.Text(new JsonObject { ["d"] = valor }.ToJsonString(), "application/json; charset=utf-8");
        }

        private static async System.Threading.Tasks.Task<IResult> Cargar(HttpContext ctx, bool emitido)
        {
            string sesion = ctx.Request.Cookies["ASP.NET_SessionId"];
            if (sesion == null || !Sesiones.TryGetValue(sesion, out Empresa empresa) || empresa == null)
                return Results.Text(new JsonObject { ["ObError"] = "Sesión sin empresa seleccionada" }.ToJsonString());
            IFormCollection form = await ctx.Request.ReadFormAsync();
            IFormFile archivo = form.Files.FirstOrDefault();
            if (archivo == null)
                return Results.Text(new JsonObject { ["ObError"] = "No se recibió el archivo" }.ToJsonString());
            string uuid = Path.GetFileNameWithoutExtension(archivo.FileName).ToUpperInvariant();
            string xml;
            using (var lector = new StreamReader(archivo.OpenReadStream()))
                xml = await lector.ReadToEndAsync();

            var validaciones = new JsonArray();
            bool valido = true;
            void Validar(string codigo, string descripcion, bool ok)
            {
                valido &= ok;
                validaciones.Add(new JsonObject { ["CodeValidation"] = codigo, ["DescriptionValidation"] = descripcion, ["ValidationResult"] = ok ? "OK" : "ERROR" });
            }
            XElement raiz = null;
            try { raiz = XDocument.Parse(xml).Root; } catch (Exception) { }
            Validar("ESTRUCTURA", "El archivo es un Comprobante CFDI", raiz != null && raiz.Name.LocalName == "Comprobante");
            string timbre = (string)raiz?.Descendants(Tfd + "TimbreFiscalDigital").FirstOrDefault()?.Attribute("UUID");
            Validar("TIMBRE", "El timbre fiscal tiene el UUID " + uuid, string.Equals(timbre, uuid, StringComparison.OrdinalIgnoreCase));
            string parte = emitido ? "Emisor" : "Receptor";
            XElement nodo = raiz?.Elements().FirstOrDefault(e => e.Name.LocalName == parte);
            string rfc = (string)(nodo?.Attribute("Rfc") ?? nodo?.Attribute("rfc"));
            Validar("RFC", "El " + parte.ToLower() + " es " + empresa.RFC, string.Equals(rfc, empresa.RFC, StringComparison.OrdinalIgnoreCase));

            bool duplicado = empresa.Comprobantes.ContainsKey(uuid);
            if (valido && !duplicado)
                empresa.Comprobantes[uuid] = xml;
            string guidQueue = Guid.NewGuid().ToString();
            Cargas[guidQueue] = new JsonObject { ["IsValid"] = valido, ["IsDuplicated"] = duplicado, ["ValidationItemResult"] = validaciones };
            return Results.Text(new JsonObject { ["ObError"] = "", ["Result"] = guidQueue }.ToJsonString(), "application/json; charset=utf-8");
        }
    }
}
