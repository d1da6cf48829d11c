// Sustituye al servicio ClientService (WCF, BasicHttpBinding) que corre en el equipo junto a los relojes checadores ZK:
// ZKDeviceClient (011_MiratixBusinessRH/src/ZkDevice.cs) le pide ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice",
// método, parámetros JSON) y este programa hace de los relojes: guarda en memoria, por reloj (IP y puerto de la
// conexión), los usuarios, las huellas y las checadas, y contesta cada método con lo que el cliente lee.
// Las checadas las hace la gente en el reloj; aquí se registran con POST /checar (JSON: IP, Port, UserId, TransDate,
// VerifyMode, inOutMode), y sólo de usuarios dados de alta y habilitados en ese reloj.
// Uso: Checador [--port N]  (o MIRATIX_CHECADOR_PORT; 8733 por omisión). Escucha sólo en 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace Checador
{
    internal sealed class Reloj
    {
        public List<JsonObject> Usuarios = new List<JsonObject>();
        public List<JsonObject> Huellas = new List<JsonObject>();
        public List<JsonObject> Checadas = new List<JsonObject>();
        public Dictionary<string, JsonNode> Tiempos = new Dictionary<string, JsonNode>();
        public TimeSpan Desfase = TimeSpan.Zero;
        public int Apagado;
        public bool Habilitado = true;
    }

    internal static class Program
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Tempuri = "http://tempuri.org/";
        private static readonly Dictionary<string, Reloj> Relojes = new Dictionary<string, Reloj>();

        private static int Main(string[] args)
        {
            int port = int.Parse(Environment.GetEnvironmentVariable("MIRATIX_CHECADOR_PORT") ?? "8733");
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Sustituto del servicio de relojes checadores escuchando en 127.0.0.1:" + port);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    lock (Relojes)
                        Atender(ctx);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
                finally
                {
                    ctx.Response.Close();
                }
            }
        }

        private static void Atender(HttpListenerContext ctx)
        {
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            if (path == "/checar" && ctx.Request.HttpMethod == "POST")
            {
                string error = Checar(JsonNode.Parse(body).AsObject());
                Responder(ctx, error == null ? 200 : 400, "text/plain", error ?? "ok");
                return;
            }
            if (path != "/ClientService" || ctx.Request.HttpMethod != "POST")
            {
                Responder(ctx, 404, "text/plain", "No encontrado");
                return;
            }
            XElement llamada = XDocument.Parse(body).Root.Element(Soap + "Body").Elements().First();
            string metodo = (string)llamada.Element(Tempuri + "method");
            try
            {
                if (llamada.Name.LocalName != "ExecuteMethod")
                    throw new InvalidOperationException("Operación no soportada: " + llamada.Name.LocalName);
                JsonArray parametros = JsonNode.Parse((string)llamada.Element(Tempuri + "parameters")).AsArray();
                var valores = parametros.Select(p => JsonNode.Parse((string)p["Value"])).ToList();
                JsonObject conexion = valores.Last().AsObject();
                string resultado = Ejecutar(metodo, valores, RelojDe(conexion), conexion);
                var respuesta = new XElement(Tempuri + "ExecuteMethodResponse", new XElement(Tempuri + "ExecuteMethodResult", resultado));
                Responder(ctx, 200, "text/xml; charset=utf-8", Sobre(respuesta).ToString(SaveOptions.DisableFormatting));
            }
            catch (Exception ex)
            {
                var falla = new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", ex.Message));
                Responder(ctx, 500, "text/xml; charset=utf-8", Sobre(falla).ToString(SaveOptions.DisableFormatting));
            }
        }

        private static XDocument Sobre(XElement contenido)
        {
            return new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", contenido)));
        }

        private static void Responder(HttpListenerContext ctx, int status, string tipo, string texto)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(texto);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = tipo;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static Reloj RelojDe(JsonObject conexion)
        {
            string clave = (string)conexion["IP"] + ":" + (int)conexion["Port"];
            if (!Relojes.TryGetValue(clave, out Reloj reloj))
                Relojes[clave] = reloj = new Reloj();
            return reloj;
        }

        private static JsonObject Usuario(Reloj reloj, string codigo)
        {
            return reloj.Usuarios.FirstOrDefault(u => (string)u["CodigoChecador"] == codigo);
        }

        private static string Json(object valor)
        {
            return JsonSerializer.Serialize(valor);
        }

        /// <summary>Ejecuta el método del driver sobre el reloj y devuelve el JSON que el cliente deserializa.</summary>
        private static string Ejecutar(string metodo, List<JsonNode> p, Reloj reloj, JsonObject conexion)
        {
            switch (metodo)
            {
                case "TestConnection":
                    return "true";
                case "GetSerialNumber":
                    return Json("ZK" + ((string)conexion["IP"]).Replace(".", "") + conexion["Port"]);
                case "GetZKFingerVersion":
                    return "10";
                case "GetTime":
                    return Json(DateTime.Now.Add(reloj.Desfase).ToString("s"));
                case "SetTime":
                    reloj.Desfase = DateTime.Parse((string)p[0]) - DateTime.Now;
                    return "null";
                case "GetIdleTime": case "GetOffTime": case "GetResumeTime": case "GetSleepTime":
                    return reloj.Tiempos.TryGetValue(metodo.Substring(3), out JsonNode t) ? t.ToJsonString() : "{\"Value\":0,\"Time\":\"00:00:00\"}";
                case "SetIdleTime": case "SetOffTime": case "SetResumeTime": case "SetSleepTime":
                    reloj.Tiempos[metodo.Substring(3)] = p[0].DeepClone();
                    return "null";
                case "GetTurnOffDuration":
                    return reloj.Apagado.ToString();
                case "SetTurnOffDuration":
                    reloj.Apagado = (int)p[0];
                    return "null";
                case "EnableDevice":
                    reloj.Habilitado = (bool)p[0];
                    return "null";
                case "RestarDevice":
                    return "null";
                case "ImportUsers":
                    return new JsonArray(reloj.Usuarios.Select(u => (JsonNode)u.DeepClone()).ToArray()).ToJsonString();
                case "ExportUserInfo":
                    foreach (JsonObject u in p[0].AsArray().Select(n => n.AsObject()))
                    {
                        JsonObject actual = Usuario(reloj, (string)u["CodigoChecador"]);
                        if (actual != null) reloj.Usuarios.Remove(actual);
                        reloj.Usuarios.Add((JsonObject)u.DeepClone());
                    }
                    return "true";
                case "UserExists":
                    return Json(Usuario(reloj, (string)p[0]) != null);
                case "EnableUser": case "DisableUser":
                {
                    JsonObject u = Usuario(reloj, (string)p[0]);
                    if (u != null) u["Habilitado"] = metodo == "EnableUser";
                    return Json(u != null);
                }
                case "DeleteUser":
                    reloj.Usuarios.RemoveAll(u => (string)u["CodigoChecador"] == (string)p[0]);
                    reloj.Huellas.RemoveAll(h => (string)h["CodigoUsuario"] == (string)p[0]);
                    return "true";
                case "ReadTemplates":
                    return new JsonArray(reloj.Huellas.Where(h => (string)h["CodigoUsuario"] == (string)p[0])
                        .Select(h => (JsonNode)h.DeepClone()).ToArray()).ToJsonString();
                case "SaveTemplates":
                    foreach (JsonObject h in p[0].AsArray().Select(n => n.AsObject()))
                    {
                        if (Usuario(reloj, (string)h["CodigoUsuario"]) == null)
                            throw new InvalidOperationException("El usuario " + h["CodigoUsuario"] + " no está en el reloj");
                        reloj.Huellas.RemoveAll(x => (string)x["CodigoUsuario"] == (string)h["CodigoUsuario"] && (int)x["IdDedo"] == (int)h["IdDedo"]);
                        reloj.Huellas.Add((JsonObject)h.DeepClone());
                    }
                    return "true";
                case "ReadTransactons":
                    return new JsonArray(reloj.Checadas.Select(c =>
                    {
                        JsonObject copia = (JsonObject)c.DeepClone();
                        copia["MachineNumber"] = (int)conexion["MachineNumber"];
                        return (JsonNode)copia;
                    }).ToArray()).ToJsonString();
                default:
                    throw new InvalidOperationException("Método no soportado por el reloj: " + metodo);
            }
        }

        /// <summary>Checada en el reloj: sólo de un usuario dado de alta y habilitado, con el reloj habilitado.</summary>
        private static string Checar(JsonObject checada)
        {
            Reloj reloj = RelojDe(checada);
            JsonObject u = Usuario(reloj, (string)checada["UserId"]);
            if (!reloj.Habilitado) return "Reloj deshabilitado";
            if (u == null || !(bool)u["Habilitado"]) return "Usuario no registrado en el reloj: " + checada["UserId"];
            reloj.Checadas.Add(new JsonObject
            {
                ["UserId"] = (string)checada["UserId"],
                ["VerifyMode"] = (int?)checada["VerifyMode"] ?? 1,
                ["MachineNumber"] = 0,
                ["TransDate"] = (string)checada["TransDate"],
                ["inOutMode"] = (int?)checada["inOutMode"] ?? 0
            });
            return null;
        }
    }
}
