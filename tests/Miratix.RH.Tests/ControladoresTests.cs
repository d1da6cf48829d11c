/*
 * End-to-end HTTP tests for two catalogue controllers served by the host. Each test posts a record
 * to its route plus "update" and reads the "identity" field from the JSON reply. It then fetches
 * the list or combo from the same route and expects exactly one item with its own random code.
 */
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.RH.Tests
{
    /// <summary>
    /// Un controlador por parte, servido por Miratix.Web con la sesión del usuario semilla: la llamada pasa por la
    /// fachada y el servicio hasta el sustituto de la base.
    /// </summary>
    [Collection("Host")]
    public class ControladoresTests : IDisposable
    {
        private readonly HttpClient client;

        public ControladoresTests(MiratixHost host)
        {
            client = host.Entrar();
        }

        public void Dispose()
        {
            client.Dispose();
        }

        private int Guardar(string ruta, JObject info)
        {
            // .Result blocks until the call completes, so the helper runs synchronously.
            HttpResponseMessage r = client.PostAsync(ruta + "update", new StringContent(info.ToString(), Encoding.UTF8, "application/json")).Result;
            string cuerpo = r.Content.ReadAsStringAsync().Result;
            // The response body is used as the failure message, so a server error shows its
            // content.
            Assert.True(r.IsSuccessStatusCode, cuerpo);
            // The reply must be a JSON object with a lower-camel "identity" integer.
            return (int)JObject.Parse(cuerpo)["identity"];
        }

        [Fact]
        public void Mantenimiento_TipoDeCombustibleGuardadoApareceEnLaLista()
        {
            const string ruta = "api/mantenimiento/tipos-combustible/";
            // "C" plus the first 8 hex digits of a GUID gives a 9-character code unique to this
            // run.
            string codigo = "C" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int id = Guardar(ruta, new JObject { ["code"] = codigo, ["nombre"] = "Diésel " + codigo, ["idCompany"] = 1, ["idBranch"] = 1 });

            JArray lista = JArray.Parse(client.GetStringAsync(ruta + "load-list").Result);

            // Assert.Single with a predicate fails on zero matches and on duplicates, so a record
            // saved twice would also fail.
            JToken item = Assert.Single(lista, i => (string)i["codigo"] == codigo);
            Assert.Equal(id, (int)item["id"]);
            Assert.Equal("Diésel " + codigo, (string)item["nombre"]);
        }

        [Fact]
        public void RH_MotivoGuardadoApareceEnElComboDeLaSucursal()
        {
            const string ruta = "api/rh/motivos/";
            string codigo = "M" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int id = Guardar(ruta, new JObject { ["code"] = codigo, ["nombre"] = "Renuncia " + codigo, ["descripcion"] = "Voluntaria", ["idCompany"] = 1, ["idBranch"] = 1 });

            // idSucursal=1 matches the idBranch the record was saved with.
            JArray combo = JArray.Parse(client.GetStringAsync(ruta + "load-cbo?idSucursal=1").Result);

            JToken item = Assert.Single(combo, i => (string)i["codigo"] == codigo);
            Assert.Equal(id, (int)item["id"]);
            Assert.Equal("Renuncia " + codigo, (string)item["nombre"]);
        }
    }
}
