/*
 * Sends a bank record to the accounting catalog over HTTP with a logged-in client, then reads it
 * back by its new id and compares the saved fields.
 */
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.Contabilidad.Tests
{
    /// <summary>
    /// Un catálogo de Contabilidad (bancos) por HTTP con sesión: controlador de 020, fachada, servicio y Accounting.sql.
    /// </summary>
    [Collection("Host")]
    public class BancosControllerTests
    {
        private readonly HttpClient client;

        public BancosControllerTests(MiratixHost host)
        {
            client = host.Entrar();
        }

        [Fact]
        public void Bancos_GuardaYConsultaUnBancoDelCatalogo()
        {
            // A random code makes clashes with banks saved in earlier runs unlikely.
            string codigo = "B" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var banco = new JObject { ["code"] = codigo, ["nombre"] = "Banco de Prueba", ["codigoFiscal"] = "002", ["idCompany"] = 1, ["idBranch"] = 1 };

            // Posts straight to "update" with every field filled in, without first fetching a
            // blank object from "create".
            HttpResponseMessage respuesta = client.PostAsync("api/contabilidad/bancos/update",
                new StringContent(banco.ToString(), Encoding.UTF8, "application/json")).Result;
            string cuerpo = respuesta.Content.ReadAsStringAsync().Result;
            // On failure the assertion message is the server's reply.
            Assert.True(respuesta.IsSuccessStatusCode, cuerpo);
            int id = (int)JObject.Parse(cuerpo)["identity"];

            // The read uses the identity returned by the save, so it checks that record and not
            // another bank with the same name.
            JObject leido = JObject.Parse(client.GetStringAsync("api/contabilidad/bancos/get-detail-id?itemID=" + id).Result);

            Assert.True(id > 0);
            Assert.Equal(codigo, (string)leido["code"]);
            Assert.Equal("Banco de Prueba", (string)leido["nombre"]);
            Assert.Equal("002", (string)leido["codigoFiscal"]);
        }
    }
}
