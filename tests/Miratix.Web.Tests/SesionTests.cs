/*
 * Tests how sessions are obtained and enforced, all against the one host shared by the "Host"
 * collection. Clients come either from host.Entrar, which is also called with a new user's name
 * and password, or from host.Factory.CreateClient. The system session and a server parameter are
 * read with an Entrar client, and the same two routes must fail from a CreateClient client. Login
 * is a GET with the credentials in the query string. A wrong password gives 204 with an empty
 * body, and an unknown session ID gives 400. The last test creates a user through one session and
 * then works as that user.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Miratix.Web.Tests
{
    /// <summary>
    /// Arranque (sesión del usuario de sistema), inicio de sesión por HTTP y validación de la sesión.
    /// </summary>
    [Collection("Host")]
    public class SesionTests
    {
        /// <summary>
        /// Every test in the collection gets this same instance, so each test makes its own clients
        /// from it and disposes them within its using block.
        /// </summary>
        private readonly MiratixHost host;

        public SesionTests(MiratixHost host)
        {
            this.host = host;
        }

        [Fact]
        public void Arranque_AbreLaSesionDelUsuarioDeSistema()
        {
            using (HttpClient client = host.Entrar())
            {
                JObject sesion = JObject.Parse(client.GetStringAsync("api/kernel/server/system-session").Result);

                Assert.Equal("system", (string)sesion["user"]["userName"]);
                // Only a non-empty GUID is checked, because the session ID changes from run to
                // run.
                Assert.NotEqual(Guid.Empty, (Guid)sesion["sessionID"]);
                Assert.Equal("http://127.0.0.1:14350/ReportServer",
                    client.GetStringAsync("api/kernel/server/parameter?path=System/Reports&name=ReportServerUrl").Result);
            }
        }

        [Fact]
        public void Servidor_SinSesionNoDaLaSesionDelSistemaNiSusParametros()
        {
            using (HttpClient client = host.Factory.CreateClient())
            {
                // Only failure is asserted, not a specific status code, so any non-success status
                // passes.
                Assert.False(client.GetAsync("api/kernel/server/system-session").Result.IsSuccessStatusCode);
                Assert.False(client.GetAsync("api/kernel/server/parameter?path=System/Reports&name=ReportServerUrl").Result.IsSuccessStatusCode);
            }
        }

        [Fact]
        public void Login_ConElUsuarioSemillaDevuelveLaSesionConSusAccesos()
        {
            using (HttpClient client = host.Factory.CreateClient())
            {
                JObject sesion = JObject.Parse(client.GetStringAsync(
                    "api/kernel/security/usuarios/login?userName=admin&password=admin&workstation=PC-PRUEBA").Result);

                Assert.NotEqual(Guid.Empty, (Guid)sesion["sessionID"]);
                Assert.Equal("PC-PRUEBA", (string)sesion["workStation"]);
                JToken usuario = sesion["user"];
                Assert.Equal("admin", (string)usuario["userName"]);
                // La contraseña no sale en la sesión
                Assert.Equal(string.Empty, (string)usuario["password"]);
                Assert.Equal("Administrador", (string)usuario["persona"]["nombre"]);
                // Contains only requires the seed codes to appear; the user may have other
                // branches and companies as well.
                Assert.Contains("SUC01", usuario["sucursales"].Select(s => (string)s["codigo"]));
                Assert.Contains("EMP01", usuario["empresas"].Select(e => (string)e["codigo"]));
            }
        }

        [Fact]
        public void Login_ConContraseniaErroneaNoDaSesion()
        {
            using (HttpClient client = host.Factory.CreateClient())
            {
                HttpResponseMessage r = client.GetAsync("api/kernel/security/usuarios/login?userName=admin&password=otra&workstation=PC").Result;

                // A rejected login is not reported with an error status: it returns 204 and no
                // body, so a caller has to check for content rather than rely on the status code.
                Assert.Equal(HttpStatusCode.NoContent, r.StatusCode);
                Assert.Equal(string.Empty, r.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void Catalogo_ConSesionDesconocidaSeRechaza()
        {
            using (HttpClient client = host.Factory.CreateClient())
            {
                // A fresh GUID cannot match any stored session, so the request carries a session
                // ID that is well-formed but unknown.
                client.DefaultRequestHeaders.Add("Miratix-sessionID", Guid.NewGuid().ToString());

                HttpResponseMessage r = client.GetAsync("api/kernel/general/paises/create").Result;

                Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
                // Only the start of the error text is fixed; whatever the server appends after it
                // is not checked.
                Assert.StartsWith("Error al crear paquete de información.", (string)JObject.Parse(r.Content.ReadAsStringAsync().Result)["error"]);
            }
        }

        [Fact]
        public void UsuarioNuevo_CreadoConUnaSesionEntraConSuContrasenia()
        {
            // Ten hex characters taken from a new GUID make the user name differ on every run
            // against the same database.
            string nombre = "u" + Guid.NewGuid().ToString("N").Substring(0, 10);
            using (HttpClient admin = host.Entrar())
            {
                var usuario = new JObject
                {
                    ["userName"] = nombre,
                    ["password"] = "clave-" + nombre,
                    ["correo"] = nombre + "@miratix.local",
                    ["idCompany"] = 1,
                    ["idBranch"] = 1,
                    ["persona"] = new JObject { ["nombre"] = "Usuario", ["apellidoPaterno"] = "De Prueba", ["idCompany"] = 1, ["idBranch"] = 1 }
                };
                HttpResponseMessage r = admin.PostAsync("api/kernel/security/usuarios/update",
                    new StringContent(usuario.ToString(), Encoding.UTF8, "application/json")).Result;
                string cuerpo = r.Content.ReadAsStringAsync().Result;
                Assert.True(r.IsSuccessStatusCode, cuerpo);
                // An identity above 2 is required, so a response that returned 0 or a low existing
                // ID fails the test.
                Assert.True((int)JObject.Parse(cuerpo)["identity"] > 2);
            }

            using (HttpClient nuevo = host.Entrar(nombre, "clave-" + nombre))
            {
                // Con su propia sesión trabaja en un catálogo
                JObject pais = JObject.Parse(nuevo.GetStringAsync("api/kernel/general/paises/create").Result);
                // The create route returns a blank item with identity 0, so this proves only that
                // the new user's own session is accepted on a catalog route.
                Assert.Equal(0, (int)pais["identity"]);
            }
        }
    }
}
