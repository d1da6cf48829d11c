using System;
using System.Net.Http;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Miratix.Contabilidad.Tests
{
    /// <summary>
    /// Miratix.Web en memoria contra el sustituto de la base (stubs/SqlServer/start, 127.0.0.1 puerto 1433 o
    /// MIRATIX_SQL_PORT), con sesión del usuario semilla "admin".
    /// </summary>
    public class HostFixture : IDisposable
    {
        public WebApplicationFactory<Miratix.Web.Program> Factory { get; }
        public HttpClient Client { get; }

        public HostFixture()
        {
            Environment.SetEnvironmentVariable("DataSources__0__ConnectionString", ConnectionString());
            Factory = new WebApplicationFactory<Miratix.Web.Program>();
            Client = Factory.CreateClient();

            JObject sesion = JObject.Parse(Client.GetStringAsync("api/kernel/security/usuarios/login?userName=admin&password=" +
                Uri.EscapeDataString(Password) + "&workstation=PRUEBAS").Result);
            Client.DefaultRequestHeaders.Add("Miratix-sessionID", (string)sesion["SessionID"]);
        }

        public const string Password = "admin";

        /// <summary>
        /// La cadena del origen "Miratix" de appsettings.json, con el puerto de MIRATIX_SQL_PORT si está puesto.
        /// </summary>
        public static string ConnectionString()
        {
            string puerto = Environment.GetEnvironmentVariable("MIRATIX_SQL_PORT");
            return "Data Source=127.0.0.1," + (string.IsNullOrEmpty(puerto) ? "1433" : puerto) +
                ";Initial Catalog=miratix;User ID=sa;Password=miratix;Encrypt=false;Pooling=true";
        }

        public void Dispose()
        {
            Client.Dispose();
            Factory.Dispose();
        }
    }

    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }

    [Collection("Host")]
    public class BancosControllerTests
    {
        private readonly HttpClient client;

        public BancosControllerTests(HostFixture host)
        {
            client = host.Client;
        }

        [Fact]
        public void Bancos_GuardaYConsultaUnBancoDelCatalogo()
        {
            string codigo = "B" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var banco = new JObject { ["Code"] = codigo, ["Nombre"] = "Banco de Prueba", ["CodigoFiscal"] = "002", ["IdCompany"] = 1, ["IdBranch"] = 1 };

            HttpResponseMessage respuesta = client.PostAsync("api/contabilidad/bancos/update",
                new StringContent(banco.ToString(), Encoding.UTF8, "application/json")).Result;
            string cuerpo = respuesta.Content.ReadAsStringAsync().Result;
            Assert.True(respuesta.IsSuccessStatusCode, cuerpo);
            int id = (int)JObject.Parse(cuerpo)["Identity"];

            JObject leido = JObject.Parse(client.GetStringAsync("api/contabilidad/bancos/get-detail-id?itemID=" + id).Result);

            Assert.True(id > 0);
            Assert.Equal(codigo, (string)leido["Code"]);
            Assert.Equal("Banco de Prueba", (string)leido["Nombre"]);
            Assert.Equal("002", (string)leido["CodigoFiscal"]);
        }
    }
}
