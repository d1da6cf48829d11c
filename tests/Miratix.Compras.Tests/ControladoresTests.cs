/*
 * Saves one catalog record in inventory, treasury and purchasing through a logged-in HttpClient
 * from host.Entrar, then reads it back by id, list or code. `Guardar` stamps company and branch 1
 * on the record, posts it to update and fails with the response body. `Codigo` adds 8 hex
 * characters from a new GUID so codes do not repeat between runs. xUnit disposes the client after
 * each test through IDisposable.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.Compras.Tests
{
    /// <summary>
    /// Un catálogo por parte servido por su controlador desde el host, con sesión: fachada, servicio y sustituto de la base.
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

        /// <summary>
        /// The prefix plus the first 8 characters of a GUID in "N" format, for example "T" followed
        /// by 8 hex digits, 9 characters in all.
        /// </summary>
        private static string Codigo(string prefijo)
        {
            return prefijo + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        private JObject Guardar(string ruta, JObject info)
        {
            // Overwrites any idCompany or idBranch already in `info`, and changes the caller's
            // object.
            info["idCompany"] = 1;
            info["idBranch"] = 1;
            // `.Result` blocks until the response arrives, so the test stays synchronous.
            HttpResponseMessage r = client.PostAsync(ruta + "update", new StringContent(info.ToString(), Encoding.UTF8, "application/json")).Result;
            string cuerpo = r.Content.ReadAsStringAsync().Result;
            // The body is the assertion message, so a failed save shows what the server answered.
            Assert.True(r.IsSuccessStatusCode, cuerpo);
            return JObject.Parse(cuerpo);
        }

        [Fact]
        public void Inventario_UnidadDeMedidaConSuTipo()
        {
            JObject tipo = Guardar("api/inventario/unidades-medida-tipo/", new JObject { ["code"] = Codigo("T"), ["nombre"] = "Peso" });
            int idTipo = (int)tipo["identity"];
            string codigo = Codigo("U");
            // The unit refers to the type saved just before, through idTipo.
            JObject unidad = Guardar("api/inventario/unidades-medida/", new JObject
            {
                ["code"] = codigo, ["nombre"] = "Caja de 12", ["abreviatura"] = "cj", ["idUnidadMedidaTipo"] = idTipo,
                ["base"] = false, ["factor"] = 12, ["fraccionable"] = false, ["paquete"] = true
            });

            JObject leida = JObject.Parse(client.GetStringAsync("api/inventario/unidades-medida/get-detail-id?itemID=" + (int)unidad["identity"]).Result);
            Assert.Equal(codigo, (string)leida["code"]);
            Assert.Equal(12m, (decimal)leida["factor"]);
            Assert.True((bool)leida["paquete"]);
            // The type's name comes nested under tipoUnidad in the unit's detail.
            Assert.Equal("Peso", (string)leida["tipoUnidad"]["nombre"]);

            JArray delTipo = JArray.Parse(client.GetStringAsync("api/inventario/unidades-medida/load-list?idUnidadMedidaTipo=" + idTipo).Result);
            // The type is new, so exactly one unit, the one saved here, must be listed for it.
            Assert.Equal(new[] { codigo }, delTipo.Select(u => (string)u["codigo"]).ToArray());
        }

        [Fact]
        public void Tesoreria_TipoDePagoEnLaListaDeLaSucursal()
        {
            string codigo = Codigo("P");
            Guardar("api/tesoreria/pagos-tipo/", new JObject { ["code"] = codigo, ["nombre"] = "Transferencia", ["idOperacionTipo"] = 2, ["interno"] = true });

            JArray lista = JArray.Parse(client.GetStringAsync("api/tesoreria/pagos-tipo/load-list?IdSucursal=1").Result);
            // Single fails if the code is missing from the branch list or appears more than once.
            JToken tipo = lista.Single(t => (string)t["codigo"] == codigo);
            Assert.Equal("Transferencia", (string)tipo["nombre"]);
            Assert.True((bool)tipo["interno"]);
        }

        [Fact]
        public void Compras_TipoDeRequisicionPorCodigo()
        {
            string codigo = Codigo("R");
            JObject guardado = Guardar("api/compras/tipos-requisicion/", new JObject { ["code"] = codigo, ["nombre"] = "Mantenimiento", ["idCuenta"] = 7 });

            // Looked up by branch 1 and code, it must return the same identity the save returned.
            JObject leido = JObject.Parse(client.GetStringAsync("api/compras/tipos-requisicion/get-detail-code?idBranch=1&code=" + codigo).Result);
            Assert.Equal((int)guardado["identity"], (int)leido["identity"]);
            Assert.Equal("Mantenimiento", (string)leido["nombre"]);
            Assert.Equal(7, (int)leido["idCuenta"]);
        }
    }
}
