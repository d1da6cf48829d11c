/*
 * Tests the PAC_Digibox client against a SOAP service on the loopback interface. ServicioSoap
 * picks a free port, serves each request on a background loop, and wraps whatever Responder
 * returns in a SOAP envelope. Responder answers authentication with TOKEN-1. It returns the two
 * UUIDs only when the pending-requests body carries that token and the RFC, so IniciarSesion must
 * run before ObtenerPeticionesPendientes. The status code passed to Responder decides which case
 * is tested: 1100 for the UUID list, 300 for a BusinessException.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Xunit;

namespace Miratix.Contabilidad.Tests
{
    /// <summary>
    /// Clientes WCF del PAC Digibox (autenticación y solicitudes de cancelación pendientes) contra un servicio SOAP
    /// de prueba en 127.0.0.1 que contesta según la acción recibida.
    /// </summary>
    public class PacDigiboxTests
    {
        /// <summary>
        /// Wraps a body in a SOAP 1.1 envelope.
        /// </summary>
        private static string Sobre(string cuerpo)
        {
            return "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" + cuerpo + "</s:Body></s:Envelope>";
        }

        /// <summary>
        /// Atiende peticiones SOAP hasta que se cierra; la respuesta la decide la función con (acción, cuerpo).
        /// </summary>
        private sealed class ServicioSoap : IDisposable
        {
            /// <summary>
            /// ServicioSoap owns the listener, and Dispose closes it, which ends the serving loop.
            /// </summary>
            private readonly HttpListener listener = new HttpListener();
            public string Url { get; }

            public ServicioSoap(Func<string, string, string> responder)
            {
                // Binding to port 0 lets the operating system pick a free port. The port is read
                // and then released so that HttpListener can take it.
                var tcp = new TcpListener(IPAddress.Loopback, 0);
                tcp.Start();
                int puerto = ((IPEndPoint)tcp.LocalEndpoint).Port;
                tcp.Stop();
                // The prefix covers the whole host root, so the /servicio.asmx path given to the
                // client is served as well.
                Url = "http://127.0.0.1:" + puerto + "/servicio.asmx";
                listener.Prefixes.Add("http://127.0.0.1:" + puerto + "/");
                listener.Start();
                // A single background task handles the requests one at a time, in order.
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext ctx;
                        // Once the listener is closed, GetContext throws, and returning here ends
                        // the task.
                        try { ctx = listener.GetContext(); } catch { return; }
                        string cuerpo = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                        // The SOAPAction header may arrive in quotes, which are trimmed. A missing
                        // header becomes empty, and Responder then throws.
                        string accion = (ctx.Request.Headers["SOAPAction"] ?? string.Empty).Trim('"');
                        byte[] respuesta = Encoding.UTF8.GetBytes(Sobre(responder(accion, cuerpo)));
                        ctx.Response.ContentType = "text/xml; charset=utf-8";
                        ctx.Response.OutputStream.Write(respuesta, 0, respuesta.Length);
                        ctx.Response.Close();
                    }
                });
            }

            public void Dispose()
            {
                listener.Close();
            }
        }

        private static string Responder(string accion, string cuerpo, string codEstatus)
        {
            // The two actions use different namespaces, and each is matched exactly.
            if (accion == "http://digibox.com/AutenticarBasico")
            {
                // The login request must carry the user name passed to IniciarSesion.
                Assert.Contains("<usuario>usuario1</usuario>", cuerpo);
                return "<AutenticarBasicoResponse xmlns=\"http://digibox.com/\"><AutenticarBasicoResult>TOKEN-1</AutenticarBasicoResult></AutenticarBasicoResponse>";
            }
            if (accion == "http://digibox.com.mx/ObtenerPeticionesPendientes")
            {
                // Las peticiones llevan el token que dio la autenticación.
                string uuids = cuerpo.Contains("TOKEN-1") && cuerpo.Contains("AAA010101AAA")
                    ? "<string>11111111-2222-3333-4444-555555555555</string><string>66666666-7777-8888-9999-000000000000</string>" : string.Empty;
                // The status value is sent followed by a space inside CodEstatus.
                return "<ObtenerPeticionesPendientesResponse xmlns=\"http://digibox.com.mx/\"><ObtenerPeticionesPendientesResult>" +
                    "<CodEstatus>" + codEstatus + " </CodEstatus><UUID>" + uuids + "</UUID></ObtenerPeticionesPendientesResult></ObtenerPeticionesPendientesResponse>";
            }
            // Any other action throws, so the loop ends without replying.
            throw new InvalidOperationException("Acción no esperada: " + accion);
        }

        [Fact]
        public void PeticionesPendientes_DevuelveLosUuidsConElTokenDeLaSesion()
        {
            // Status 1100 makes the client return both UUIDs, in the order the service lists them.
            using (var servicio = new ServicioSoap((a, c) => Responder(a, c, "1100")))
            {
                var pac = new PAC_Digibox();
                // The session is started first, so that later requests carry TOKEN-1.
                pac.IniciarSesion("AAA010101AAA", "usuario1", "secreto", servicio.Url);

                string[] uuids = pac.ObtenerPeticionesPendientes("AAA010101AAA", servicio.Url);

                Assert.Equal(new[] { "11111111-2222-3333-4444-555555555555", "66666666-7777-8888-9999-000000000000" }, uuids);
            }
        }

        [Fact]
        public void PeticionesPendientes_UsuarioNoValidoEsErrorDeNegocio()
        {
            // With status 300 the client must throw a BusinessException whose message is exactly
            // "Usuario No Válido".
            using (var servicio = new ServicioSoap((a, c) => Responder(a, c, "300")))
            {
                var pac = new PAC_Digibox();
                pac.IniciarSesion("AAA010101AAA", "usuario1", "secreto", servicio.Url);

                var ex = Assert.Throws<BusinessException>(() => pac.ObtenerPeticionesPendientes("AAA010101AAA", servicio.Url));
                Assert.Equal("Usuario No Válido", ex.Message);
            }
        }
    }
}
