// Sustituye al servicio de notificaciones a dispositivos (API heredada de FCM, POST /fcm/send) al que manda
// DispositivosConfiguracionService.EnviaNotificacion (010_MiratixBusinessMantenimiento) el aviso de cambio de configuración.
// Como FCM: pide la cabecera "Authorization: key=..." (401 sin ella), lee el JSON y entrega el mensaje a cada destino: "to" y los
// tokens de "registration_ids" (un arreglo, o un objeto con arreglos, como lo arma el código). Contesta 200 con el resultado por
// destino (multicast_id, success, failure, results[] con message_id o el error "InvalidRegistration" para un token vacío) y 400
// si el cuerpo no es JSON o no hay destinos. Los mensajes entregados se consultan con GET /mensajes (el más reciente al final).
// Uso: Push [--port N]  (o MIRATIX_PUSH_PORT; 14320 por omisión). Escucha sólo en 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Push
{
    internal static class Program
    {
        private static readonly JsonArray Mensajes = new JsonArray();
        private static long _multicast = 6000000000000000000;
        private static long _mensaje;

        private static int Main(string[] args)
        {
            int port = int.Parse(Environment.GetEnvironmentVariable("MIRATIX_PUSH_PORT") ?? "14320");
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Sustituto del servicio de notificaciones escuchando en 127.0.0.1:" + port);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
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
            string metodo = ctx.Request.HttpMethod.ToUpperInvariant();
            string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            if (path == "/mensajes" && metodo == "GET")
            {
                Responder(ctx, 200, "application/json", Mensajes.ToJsonString());
                return;
            }
            if (path != "/fcm/send" || metodo != "POST")
            {
                Responder(ctx, 404, "text/plain", "No encontrado");
                return;
            }
            string autorizacion = ctx.Request.Headers["Authorization"] ?? string.Empty;
            if (!autorizacion.StartsWith("key=") || autorizacion.Length == 4)
            {
                Responder(ctx, 401, "text/plain", "Unauthorized");
                return;
            }
            JsonObject aviso;
            try
            {
                aviso = JsonNode.Parse(new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd()).AsObject();
            }
            catch (Exception ex) when (ex is JsonException || ex is InvalidOperationException)
            {
                Responder(ctx, 400, "text/plain", "JSON_PARSING_ERROR: " + ex.Message);
                return;
            }
            var destinos = new List<string>();
            if (aviso["to"] is JsonValue to)
                destinos.Add(to.ToString());
            Tokens(aviso["registration_ids"], destinos);
            if (destinos.Count == 0)
            {
                Responder(ctx, 400, "text/plain", "Missing \"registration_ids\" or \"to\" field");
                return;
            }
            var resultados = new JsonArray();
            int entregados = 0;
            foreach (string destino in destinos)
            {
                if (destino.Trim().Length == 0)
                {
                    resultados.Add(new JsonObject { ["error"] = "InvalidRegistration" });
                    continue;
                }
                string id = "0:" + (++_mensaje) + "%miratix";
                resultados.Add(new JsonObject { ["message_id"] = id });
                entregados++;
                lock (Mensajes)
                    Mensajes.Add(new JsonObject
                    {
                        ["message_id"] = id,
                        ["fecha"] = DateTimeOffset.Now.ToString("o"),
                        ["remitente"] = ctx.Request.Headers["Sender"] ?? string.Empty,
                        ["destino"] = destino,
                        ["prioridad"] = aviso["priority"]?.DeepClone(),
                        ["data"] = aviso["data"]?.DeepClone()
                    });
            }
            var respuesta = new JsonObject
            {
                ["multicast_id"] = ++_multicast,
                ["success"] = entregados,
                ["failure"] = destinos.Count - entregados,
                ["canonical_ids"] = 0,
                ["results"] = resultados
            };
            Responder(ctx, 200, "application/json", respuesta.ToJsonString());
        }

        private static void Tokens(JsonNode nodo, List<string> destinos)
        {
            switch (nodo)
            {
                case JsonArray arreglo:
                    foreach (JsonNode t in arreglo)
                        Tokens(t, destinos);
                    break;
                case JsonObject objeto:
                    foreach (KeyValuePair<string, JsonNode> par in objeto)
                        Tokens(par.Value, destinos);
                    break;
                case JsonValue valor:
                    destinos.Add(valor.ToString());
                    break;
            }
        }

        private static void Responder(HttpListenerContext ctx, int status, string tipo, string texto)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(texto);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = tipo;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
