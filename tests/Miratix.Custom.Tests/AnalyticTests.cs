/*
 * Exercises the custom catalogs and dashboards through the HTTP API of a shared host, using the
 * Leer, Enviar and Codigo helpers from CustomEntorno. A theory runs the same cycle against each
 * catalog route: save, read, search, duplicate, deactivate and delete. The other tests chain a SQL
 * datasource type, a datasource, a query and a graph, and place graphs on dashboards. They also
 * start a graph's data computation and poll until its stored result appears. Random codes make
 * every run create new records.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Miratix.Data;
using Miratix.Web.Tests;
using Newtonsoft.Json.Linq;
using Xunit;
using static Miratix.Custom.Tests.CustomEntorno;

namespace Miratix.Custom.Tests
{
    /// <summary>
    /// Analytic (001): la ida y vuelta de los catálogos de las partes custom (Analytic, Translator, lockers de IxbeTo) y
    /// los tableros con sus gráficas, con el resultado de la consulta guardado por fecha.
    /// </summary>
    [Collection("Host")]
    public class AnalyticTests : IDisposable
    {
        /// <summary>
        /// Created per test instance from host.Entrar() and disposed in Dispose.
        /// </summary>
        private readonly HttpClient client;

        public AnalyticTests(MiratixHost host)
        {
            client = host.Entrar();
        }

        public void Dispose()
        {
            client.Dispose();
        }

        [Theory]
        [InlineData("api/analytic/dashboards/")]
        [InlineData("api/analytic/graphs/")]
        [InlineData("api/analytic/datasources/")]
        [InlineData("api/analytic/datasourcestype/")]
        [InlineData("api/analytic/parameters/")]
        [InlineData("api/analytic/parameters-types/")]
        [InlineData("api/analytic/queries/")]
        [InlineData("api/analytic/reports/")]
        [InlineData("api/translator/datasets/")]
        [InlineData("api/translator/transpilers/")]
        [InlineData("api/ixbeto.custom/lockers/")]
        public void Catalogo_SeGuardaLeeBuscaDesactivaYElimina(string ruta)
        {
            // Codigo appends 8 random uppercase hex characters to the prefix, giving each case a
            // fresh code.
            string codigo = Codigo("R");
            // The create route returns a blank template. Every property holding an empty string is
            // filled with the lower-case code so that text fields are not left empty; for example,
            // "" becomes "r1a2b3c4d" for the code "R1A2B3C4D".
            var info = (JObject)Leer(client, ruta + "create");
            foreach (JProperty p in info.Properties().Where(p => p.Value.Type == JTokenType.String && (string)p.Value == string.Empty))
                p.Value = codigo.ToLowerInvariant();
            // Merge overwrites code, idCompany and idBranch on the template. Branch 1 is also the
            // branch the keyword search uses.
            info.Merge(new JObject { ["code"] = codigo, ["idCompany"] = 1, ["idBranch"] = 1 });
            int id = (int)Enviar(client, ruta + "update", info)["identity"];

            Assert.Equal(codigo, (string)Leer(client, ruta + "get-detail-id?itemID=" + id)["code"]);
            Assert.Contains((JArray)Leer(client, ruta + "search-keyword?idBranch=1&keyword=" + codigo), r => (int)r["id"] == id);
            // The same body is posted again without the new id, so it counts as another record
            // with an existing code. Only the message in the body is checked, not the status code.
            HttpResponseMessage repetido = client.PostAsync(ruta + "update", new StringContent(info.ToString(), System.Text.Encoding.UTF8, "application/json")).Result;
            Assert.Contains("mismo código", repetido.Content.ReadAsStringAsync().Result);
            // Deactivation is a POST with no body, which Enviar sends as "{}".
            Enviar(client, ruta + "change-status?itemID=" + id + "&active=false", null);
            Assert.False((bool)Leer(client, ruta + "get-detail-id?itemID=" + id)["active"]);
            Assert.True(client.DeleteAsync(ruta + "delete?itemID=" + id).Result.IsSuccessStatusCode);
        }

        /// <summary>
        /// Un tablero nuevo queda con acceso para quien lo crea y trae su gráfica colocada con sus medidas; el resultado de la
        /// consulta de la gráfica se calcula como tarea asíncrona, se guarda por fecha y se lee como el del día.
        /// </summary>
        [Fact]
        public void Tablero_TraeSusGraficasYElResultadoDelDia()
        {
            // The type code is fixed at "Sql", and only the branch varies between runs.
            int tipo = (int)Enviar(client, "api/analytic/datasourcestype/update", new JObject { ["code"] = "Sql", ["nombre"] = "SQL", ["idCompany"] = 1, ["idBranch"] = new Random().Next(1000, 1000000) })["identity"];
            string origen = Codigo("DS");
            // The datasource points at the server's own database through
            // DataServices.ConnectionString(), so the query can read the rows this test has just
            // written.
            int idOrigen = (int)Enviar(client, "api/analytic/datasources/update", new JObject { ["code"] = origen, ["nombre"] = "Origen " + origen, ["idCompany"] = 1,
                ["idBranch"] = 1, ["cadenaConexion"] = DataServices.ConnectionString(), ["idDatasourceType"] = tipo })["identity"];
            // The sentence filters Analytic.Datasources to the code created above, so the result
            // holds this origin's row, named "Origen " plus the code.
            int idConsulta = (int)Enviar(client, "api/analytic/queries/update", new JObject { ["code"] = Codigo("Q"), ["nombre"] = "Orígenes", ["idCompany"] = 1,
                ["idBranch"] = 1, ["timeWait"] = 30, ["idDataSource"] = idOrigen, ["sentence"] = "SELECT Codigo, Nombre FROM Analytic.Datasources WHERE Codigo = '" + origen + "'" })["identity"];
            // A measure in state "ADDED" is saved together with the graph. The response returns it
            // with idGraph set to the new graph, which is checked below.
            JToken grafica = Enviar(client, "api/analytic/graphs/update", new JObject { ["code"] = Codigo("G"), ["nombre"] = "Gráfica", ["idCompany"] = 1, ["idBranch"] = 1,
                ["idQuery"] = idConsulta, ["graphType"] = "bar", ["dimension"] = "Codigo",
                ["measures"] = new JArray(new JObject { ["state"] = "ADDED", ["measure"] = "Nombre" }) });
            int idGrafica = (int)grafica["identity"];
            Assert.Equal(idGrafica, (int)grafica["measures"][0]["idGraph"]);

            int idTablero = (int)Enviar(client, "api/analytic/dashboards/update", new JObject { ["code"] = Codigo("D"), ["nombre"] = "Tablero", ["tipo"] = "grid",
                ["width"] = 800, ["height"] = 600, ["idCompany"] = 1, ["idBranch"] = 1 })["identity"];
            // The placement is saved through its own route after the dashboard exists: position x
            // 10, y 20 and size 300 by 200.
            Enviar(client, "api/analytic/dashboards/update-dashboard-graph", new JObject { ["idDashboard"] = idTablero, ["idGraph"] = idGrafica, ["x"] = 10, ["y"] = 20,
                ["width"] = 300, ["height"] = 200 });

            // The dashboards listed for user 2 must include the new one, with the placed graph and
            // its measure nested inside.
            JToken tablero = ((JArray)Leer(client, "api/analytic/dashboards/load-dashboards-usuario?idUsuario=2")).Single(t => (int)t["identity"] == idTablero);
            Assert.Equal(300m, (decimal)tablero["graphs"].Single()["width"]);
            Assert.Equal("Nombre", (string)tablero["graphs"].Single()["graph"]["measures"][0]["measure"]);

            // This call only starts the computation as an asynchronous task, and its response is
            // discarded.
            Leer(client, "api/analytic/graphs/load-async-data-result?idGraph=" + idGrafica + "&values=");
            JToken resultado = null;
            // Leer returns null for an empty body, which is how a result that is not stored yet
            // shows up. Polling every 100 ms for up to 100 tries allows about 10 seconds.
            for (int i = 0; i < 100 && resultado == null; i++)
            {
                Thread.Sleep(100);
                resultado = Leer(client, "api/analytic/graphs/get-data-result?idGraph=" + idGrafica + "&values=");
            }
            Assert.NotNull(resultado);
            // The stored result carries the date it was computed, which must be today. Its content
            // holds the query rows as text.
            Assert.Equal(DateTime.Today, ((DateTime)resultado["fecha"]).Date);
            Assert.Contains("Origen " + origen, (string)resultado["content"]);
        }

        /// <summary>
        /// Un tablero nuevo que se guarda ya con una gráfica colocada deja la colocación bajo el tablero recién creado.
        /// </summary>
        [Fact]
        public void TableroNuevo_GuardaLasGraficasQueTraeColocadas()
        {
            // The graph is saved without a query or measures, because only its placement is
            // checked.
            int idGrafica = (int)Enviar(client, "api/analytic/graphs/update", new JObject { ["code"] = Codigo("G"), ["nombre"] = "Gráfica", ["idCompany"] = 1,
                ["idBranch"] = 1, ["graphType"] = "bar", ["dimension"] = "Codigo" })["identity"];

            // The placement inside graphs has no idDashboard, since the dashboard has no id yet.
            // The save must fill it in with the new identity.
            JToken tablero = Enviar(client, "api/analytic/dashboards/update", new JObject { ["code"] = Codigo("D"), ["nombre"] = "Tablero", ["tipo"] = "grid",
                ["width"] = 800, ["height"] = 600, ["idCompany"] = 1, ["idBranch"] = 1,
                ["graphs"] = new JArray(new JObject { ["state"] = "ADDED", ["idGraph"] = idGrafica, ["x"] = 10, ["y"] = 20, ["width"] = 300, ["height"] = 200 }) });

            JToken colocada = Leer(client, "api/analytic/dashboards/get-detail-id?itemID=" + (int)tablero["identity"])["graphs"].Single();
            Assert.Equal((int)tablero["identity"], (int)colocada["idDashboard"]);
            Assert.Equal(idGrafica, (int)colocada["idGraph"]);
            Assert.Equal(300m, (decimal)colocada["width"]);
        }

        /// <summary>
        /// El resultado de una gráfica calculado con valores para los parámetros de su consulta se guarda con esos valores y
        /// se lee con los mismos.
        /// </summary>
        [Fact]
        public void Grafica_ResultadoConValoresSeLeeConLosMismos()
        {
            int tipo = (int)Enviar(client, "api/analytic/datasourcestype/update", new JObject { ["code"] = "Sql", ["nombre"] = "SQL", ["idCompany"] = 1, ["idBranch"] = new Random().Next(1000, 1000000) })["identity"];
            string origen = Codigo("DS");
            int idOrigen = (int)Enviar(client, "api/analytic/datasources/update", new JObject { ["code"] = origen, ["nombre"] = "Origen " + origen, ["idCompany"] = 1,
                ["idBranch"] = 1, ["cadenaConexion"] = DataServices.ConnectionString(), ["idDatasourceType"] = tipo })["identity"];
            int idConsulta = (int)Enviar(client, "api/analytic/queries/update", new JObject { ["code"] = Codigo("Q"), ["nombre"] = "Orígenes", ["idCompany"] = 1,
                ["idBranch"] = 1, ["timeWait"] = 30, ["idDataSource"] = idOrigen, ["sentence"] = "SELECT Codigo, Nombre FROM Analytic.Datasources WHERE Codigo LIKE @Patron" })["identity"];
            int idGrafica = (int)Enviar(client, "api/analytic/graphs/update", new JObject { ["code"] = Codigo("G"), ["nombre"] = "Gráfica", ["idCompany"] = 1, ["idBranch"] = 1,
                ["idQuery"] = idConsulta, ["graphType"] = "bar", ["dimension"] = "Codigo",
                ["measures"] = new JArray(new JObject { ["state"] = "ADDED", ["measure"] = "Nombre" }) })["identity"];

            // values is compact JSON that maps Patron to the code's first six characters plus "%";
            // for example, "DS1A2B3C4D" gives "DS1A2B%". It is URL-escaped so it can travel in the
            // query string.
            string valores = Uri.EscapeDataString(new JObject { ["Patron"] = origen.Substring(0, 6) + "%" }.ToString(Newtonsoft.Json.Formatting.None));
            Leer(client, "api/analytic/graphs/load-async-data-result?idGraph=" + idGrafica + "&values=" + valores);
            JToken resultado = null;
            for (int i = 0; i < 100 && resultado == null; i++)
            {
                Thread.Sleep(100);
                // The result is looked up with the same values string used to compute it, because
                // results are stored together with their values.
                resultado = Leer(client, "api/analytic/graphs/get-data-result?idGraph=" + idGrafica + "&values=" + valores);
            }
            Assert.NotNull(resultado);
            // The pattern may also match other datasources, so the test only checks that this
            // one's name is contained.
            Assert.Contains("Origen " + origen, (string)resultado["content"]);
        }
    }
}
