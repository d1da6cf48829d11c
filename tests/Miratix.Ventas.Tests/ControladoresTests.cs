/*
 * Runs one controller from each area through the web host, using an HttpClient that already
 * carries the admin session. Guardar posts to the route's update action and returns the new
 * identity, and Leer fetches the record back through get-detail-id. Both block on .Result and fail
 * with the response body as the message. A credit cash box is opened, refused a second opening and
 * closed, a brand is saved and read back, and a pre-sale route is saved over HTTP and then
 * rendered in-process by WorkaboutProTraslator. The result is parsed back the way the device reads
 * it.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Miratix.Business.Distribucion;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Security;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.Ventas.Tests
{
    /// <summary>
    /// Un controlador de cada parte (Crédito, Ventas, Distribución) respondiendo desde Miratix.Web con la sesión
    /// del usuario semilla "admin".
    /// </summary>
    [Collection("Host")]
    public class ControladoresTests : IDisposable
    {
        private const string SinCorte = "00000000-0000-0000-0000-000000000000";
        private readonly HttpClient client;

        public ControladoresTests(MiratixHost host)
        {
            // Entrar yields a client whose Miratix-sessionID header is used later to find the live
            // session on the server.
            client = host.Entrar();
        }

        public void Dispose()
        {
            // xUnit builds a new instance for each test, so each test gets and disposes its own
            // client.
            client.Dispose();
        }

        private static string Codigo(string prefijo)
        {
            // Eight hex digits from a new Guid give each run a fresh code, so repeated runs
            // against the same database don't reuse one.
            return prefijo + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        private int Guardar(string ruta, JObject info)
        {
            // The JSON is posted as-is; the response body must parse as an object with an
            // "identity" field.
            HttpResponseMessage r = client.PostAsync(ruta + "update", new StringContent(info.ToString(), Encoding.UTF8, "application/json")).Result;
            string cuerpo = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, cuerpo);
            return (int)JObject.Parse(cuerpo)["identity"];
        }

        private JObject Leer(string ruta, int id)
        {
            return JObject.Parse(client.GetStringAsync(ruta + "get-detail-id?itemID=" + id).Result);
        }

        [Fact]
        public void Credito_CajaAbreUnSoloCorteYLoCierra()
        {
            const string Cajas = "api/credito/cajas/";
            string codigo = Codigo("C");
            int idCaja = Guardar(Cajas, new JObject { ["code"] = codigo, ["nombre"] = "Caja " + codigo, ["idCompany"] = 1, ["idBranch"] = 1 });
            Assert.Equal(SinCorte, (string)Leer(Cajas, idCaja)["idCorteActual"]);

            // Opening with cajero 2 and turn 1 must make idCorteActual change from its starting
            // value.
            HttpResponseMessage r = client.GetAsync(Cajas + "abrir?idCaja=" + idCaja + "&idCajero=2&idTurno=1").Result;
            Assert.True(r.IsSuccessStatusCode, r.Content.ReadAsStringAsync().Result);
            string idCorte = (string)Leer(Cajas, idCaja)["idCorteActual"];
            Assert.NotEqual(SinCorte, idCorte);

            // Una caja con corte abierto no abre otro.
            r = client.GetAsync(Cajas + "abrir?idCaja=" + idCaja + "&idCajero=2&idTurno=2").Result;
            // A second opening while the first cut is still open must come back as 400 with the
            // business message.
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.Contains("La caja ya tiene un corte abierto.", r.Content.ReadAsStringAsync().Result);

            // Closing uses the cut id read from the detail, and afterwards idCorteActual must be
            // back to the starting value.
            r = client.GetAsync(Cajas + "cerrar?idCorte=" + idCorte).Result;
            Assert.True(r.IsSuccessStatusCode, r.Content.ReadAsStringAsync().Result);
            Assert.Equal(SinCorte, (string)Leer(Cajas, idCaja)["idCorteActual"]);
        }

        [Fact]
        public void Ventas_MarcaSeGuardaYSeLee()
        {
            const string Marcas = "api/ventas/marcas/";
            string codigo = Codigo("M");
            int id = Guardar(Marcas, new JObject { ["code"] = codigo, ["nombre"] = "Marca " + codigo, ["idCompany"] = 1, ["idBranch"] = 1 });

            // Reading back confirms that code and nombre round-trip through the camel-case JSON
            // names.
            JObject marca = Leer(Marcas, id);
            Assert.Equal(codigo, (string)marca["code"]);
            Assert.Equal("Marca " + codigo, (string)marca["nombre"]);
        }

        /// <summary>
        /// Ida y vuelta del traductor de dispositivo: la ruta se guarda por el controlador de rutas de preventa, el
        /// traductor (WorkaboutProTraslator, en el proceso del host, con su sesión y su origen de datos) la escribe
        /// como el XML del DataSet que carga el dispositivo, y el dispositivo la vuelve a leer con DataSet.ReadXml.
        /// </summary>
        [Fact]
        public void Distribucion_RutaDePreventaIdaYVueltaPorElTraductorDeDispositivo()
        {
            const string Rutas = "api/distribucion/rutas-preventa/";
            string codigo = Codigo("R");
            // idGama 3 is read back below to confirm the controller stored it, because the
            // translator later works from the stored route.
            int id = Guardar(Rutas, new JObject { ["code"] = codigo, ["tipoReparto"] = "F", ["idGama"] = 3, ["idCompany"] = 1, ["idBranch"] = 1 });
            JObject ruta = Leer(Rutas, id);
            Assert.Equal(codigo, (string)ruta["code"]);
            Assert.Equal(3, (int)ruta["idGama"]);

            // The translator needs a SessionInfo in this process, so the one created at login is
            // looked up in Server.Sessions by the client's header.
            SessionInfo sesion = Server.Sessions[Guid.Parse(client.DefaultRequestHeaders.GetValues("Miratix-sessionID").First())];
            // The caller owns the connection, and the finally block closes it even if GenerarRutas
            // throws.
            IDbConnection conexion = DataServices.OpenConnection();
            string xml;
            try
            {
                xml = new WorkaboutProTraslator(sesion, conexion, null).GenerarRutas(id);
            }
            finally
            {
                DataServices.CloseConnection(conexion);
            }

            DataSet dispositivo = new DataSet();
            // Reading without a schema makes every inferred column a string, which is why Firmada
            // and IdRuta are compared as text.
            dispositivo.ReadXml(new StringReader(xml));
            Assert.Equal("dsRutas", dispositivo.DataSetName);
            DataTable tabla = dispositivo.Tables["Rutas"];
            // The column order must match exactly, since the sequence comparison is positional.
            Assert.Equal(new[] { "Ruta", "Firmada", "IdRuta" }, tabla.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            DataRow fila = Assert.Single(tabla.Rows.Cast<DataRow>());
            Assert.Equal(codigo, fila["Ruta"]);
            Assert.Equal("false", fila["Firmada"]);
            Assert.Equal(id.ToString(), fila["IdRuta"]);
        }
    }
}
