/*
 * Drives the kernel countries catalog over HTTP with an authenticated client. The first test
 * round-trips a country with a random code: it saves, reads back every field, searches by
 * condition and by keyword, deletes, and then expects a 400 with a not-found message. The second
 * saves two countries with the same code and expects the second to be rejected with an error
 * message in the JSON "error" field.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Miratix.Web.Tests
{
    /// <summary>
    /// Un catálogo del kernel (países) por HTTP con la sesión del usuario semilla: la maquinaria común de
    /// CatalogController/CatalogService (opciones de dbo.CatalogosCustom, UPD/SEL/DEL, búsquedas).
    /// </summary>
    [Collection("Host")]
    public class CatalogoTests : IDisposable
    {
        private const string Paises = "api/kernel/general/paises/";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own client, disposed in
        /// Dispose.
        /// </summary>
        private readonly HttpClient client;

        public CatalogoTests(MiratixHost host)
        {
            client = host.Entrar();
        }

        public void Dispose()
        {
            client.Dispose();
        }

        private HttpResponseMessage Guardar(string codigo, string nombre)
        {
            // Posted straight to "update" with no identity and without fetching the "create"
            // template.
            var pais = new JObject { ["code"] = codigo, ["nombre"] = nombre, ["referencia"] = "REF", ["idCompany"] = 1, ["idBranch"] = 1 };
            return client.PostAsync(Paises + "update", new StringContent(pais.ToString(), Encoding.UTF8, "application/json")).Result;
        }

        [Fact]
        public void Paises_SeCreaLeeBuscaYBorra()
        {
            // "P" plus 8 random hex characters, so reruns do not collide.
            string codigo = "P" + Guid.NewGuid().ToString("N").Substring(0, 8);

            HttpResponseMessage r = Guardar(codigo, "País " + codigo);
            string cuerpo = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, cuerpo);
            int id = (int)JObject.Parse(cuerpo)["identity"];
            Assert.True(id > 0);

            JObject leido = JObject.Parse(client.GetStringAsync(Paises + "get-detail-id?itemID=" + id).Result);
            Assert.Equal(codigo, (string)leido["code"]);
            Assert.Equal("País " + codigo, (string)leido["nombre"]);
            Assert.Equal("REF", (string)leido["referencia"]);
            Assert.True((bool)leido["active"]);

            // Exact match on the code with paging off, so totalRows must be exactly 1.
            var solicitud = new JObject
            {
                ["conditions"] = new JArray(new JObject { ["field"] = "Codigo", ["operator"] = "=", ["value"] = codigo, ["valueType"] = "string" }),
                ["paged"] = false
            };
            r = client.PostAsync(Paises + "search?idBranch=1", new StringContent(solicitud.ToString(), Encoding.UTF8, "application/json")).Result;
            cuerpo = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, cuerpo);
            JObject resultado = JObject.Parse(cuerpo);
            Assert.Equal(1, (int)resultado["totalRows"]);
            Assert.Equal(id, (int)resultado["rows"][0]["id"]);

            // The keyword drops the leading "P", so this is a partial match; the random hex part
            // keeps it to this one country.
            JArray porPalabra = JArray.Parse(client.GetStringAsync(Paises + "search-keyword?idBranch=1&keyword=" + codigo.Substring(1)).Result);
            Assert.Single(porPalabra);
            Assert.Equal(codigo, (string)porPalabra[0]["codigo"]);

            r = client.DeleteAsync(Paises + "delete?itemID=" + id).Result;
            Assert.True(r.IsSuccessStatusCode, r.Content.ReadAsStringAsync().Result);

            // Once deleted, reading by id must give 400 and name the missing id.
            r = client.GetAsync(Paises + "get-detail-id?itemID=" + id).Result;
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.Contains("No se encontró el elemento con ID especificado (" + id + ")", r.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void Paises_CodigoRepetidoSeRechaza()
        {
            string codigo = "R" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Assert.True(Guardar(codigo, "Primero").IsSuccessStatusCode);

            HttpResponseMessage r = Guardar(codigo, "Segundo");

            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.Contains("Ya existe un elemento con el mismo código.", (string)JObject.Parse(r.Content.ReadAsStringAsync().Result)["error"]);
        }
    }
}
