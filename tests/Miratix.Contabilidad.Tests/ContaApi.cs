using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Miratix.Contabilidad.Tests
{
    /// <summary>
    /// Llamadas JSON a la API con sesión para las pruebas de contabilidad general: falla con la respuesta del host si no es 200.
    /// </summary>
    internal class ContaApi
    {
        public readonly HttpClient Client;

        public ContaApi(HttpClient client) { Client = client; }

        public static string Codigo(string prefijo) { return prefijo + Guid.NewGuid().ToString("N").Substring(0, 8); }

        public JToken Get(string ruta) { return Leer(Client.GetAsync(ruta).Result); }

        public JToken Post(string ruta, JToken cuerpo = null)
        {
            return Leer(Client.PostAsync(ruta, new StringContent((cuerpo ?? new JObject()).ToString(), Encoding.UTF8, "application/json")).Result);
        }

        public JToken Delete(string ruta) { return Leer(Client.DeleteAsync(ruta).Result); }

        /// <summary>El mensaje de error que contesta el host a un POST que debe fallar.</summary>
        public string Error(string ruta, JToken cuerpo = null)
        {
            HttpResponseMessage r = Client.PostAsync(ruta, new StringContent((cuerpo ?? new JObject()).ToString(), Encoding.UTF8, "application/json")).Result;
            string texto = r.Content.ReadAsStringAsync().Result;
            Assert.False(r.IsSuccessStatusCode, ruta + " debía fallar: " + texto);
            return texto;
        }

        private static JToken Leer(HttpResponseMessage r)
        {
            string texto = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, r.RequestMessage.RequestUri + " => " + (int)r.StatusCode + " " + texto);
            return texto.Trim() == string.Empty ? JValue.CreateNull() : JToken.Parse(texto);
        }

        /// <summary>Crea una cuenta contable afectable (o de agrupación) bajo el padre dado.</summary>
        public int Cuenta(string nombre, int idPadre, int idCuentaTipo, bool afectable)
        {
            var cuenta = (JObject)Get("api/contabilidad/cuentas/create");
            cuenta["code"] = Codigo("C"); cuenta["nombre"] = nombre; cuenta["idPadre"] = idPadre;
            cuenta["idCuentaTipo"] = idCuentaTipo; cuenta["afectable"] = afectable; cuenta["idCompany"] = 1;
            return (int)Post("api/contabilidad/cuentas/update", cuenta)["identity"];
        }

        public decimal Saldo(int idCuenta) { return (decimal)Get("api/contabilidad/cuentas/get-detail-id?itemID=" + idCuenta)["saldo"]; }

        public void Paso(string ruta, string id, int paso)
        {
            Post(ruta + "/next-step?documentID=" + id + "&idWorkflowStep=" + paso);
        }
    }
}
