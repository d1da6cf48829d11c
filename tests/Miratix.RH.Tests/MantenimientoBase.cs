/*
 * Shared helper for tests that drive the Maintenance API over HTTP. The constructor signs in
 * through the host and looks up the seed user's id. Every call then goes through Pedir, which
 * serializes an optional JSON body and blocks until the response arrives. A catalog item is built
 * by fetching the server's create template, merging in a new code, company and branch 1 plus the
 * caller's fields, and posting the result to update; Id then reads the new identity. Documents
 * take the same create-then-update path with branch 1, and Articulo goes past the API to set an
 * article's average cost directly in the database.
 */
using System;
using System.Data;
using System.Net.Http;
using System.Text;
using Miratix.Data;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.RH.Tests
{
    /// <summary>
    /// Llamadas a la API de Mantenimiento (010) con la sesión del usuario semilla y los datos que piden sus catálogos: un
    /// catálogo anidado (el equipo de un vehículo, el grupo de equipos de un grupo de vehículos, la licencia de un software) se
    /// guarda en la empresa 1 con su propio código, y un artículo de Inventario (con su costo promedio) surte las refacciones.
    /// </summary>
    internal sealed class MantenimientoBase
    {
        /// <summary>
        /// Base prefix for Mantenimiento routes; some helpers build routes on other prefixes such
        /// as api/maintenance/ and api/inventario/.
        /// </summary>
        public const string Ruta = "api/mantenimiento/";
        /// <summary>
        /// Client signed in through Entrar; every request made by this helper uses it.
        /// </summary>
        public readonly HttpClient Client;
        public readonly int IdUsuario;

        public MantenimientoBase(MiratixHost host)
        {
            Client = host.Entrar();
            // A separate client from the factory calls the login endpoint and reads user.identity
            // from the returned JSON; .Result blocks until the response arrives.
            IdUsuario = (int)JObject.Parse(host.Factory.CreateClient()
                .GetStringAsync("api/kernel/security/usuarios/login?userName=admin&password=admin&workstation=PRUEBAS").Result)["user"]["identity"];
        }

        public static string Codigo()
        {
            // M plus the first nine hex digits of a Guid gives a ten-character code that is very
            // unlikely to repeat between runs.
            return "M" + Guid.NewGuid().ToString("N").Substring(0, 9);
        }

        /// <summary>
        /// Elemento nuevo de un catálogo anidado, de la empresa y sucursal 1.
        /// </summary>
        public static JObject Anidado(JObject campos)
        {
            var info = new JObject { ["code"] = Codigo(), ["idCompany"] = 1, ["idBranch"] = 1 };
            // Merge replaces same-named properties, so the caller's fields can override code,
            // idCompany and idBranch.
            info.Merge(campos);
            return info;
        }

        public JObject Nuevo(string ruta, JObject campos)
        {
            // The create template comes from the server, so any defaults it fills are kept unless
            // Anidado or campos supplies the same property; the template's own code is replaced by
            // a new Codigo.
            var info = (JObject)Enviar(HttpMethod.Get, ruta + "create", null);
            info.Merge(Anidado(campos));
            return info;
        }

        public JObject Guardar(string ruta, JObject campos)
        {
            // Posts the merged template to update and returns the saved object, from which tests
            // read identity and nested lists.
            return (JObject)Enviar(HttpMethod.Post, ruta + "update", Nuevo(ruta, campos));
        }

        public int Id(string ruta, JObject campos)
        {
            return (int)Guardar(ruta, campos)["identity"];
        }

        public int Grupo(string nombre)
        {
            return Id(Ruta + "equipos-grupos/", new JObject { ["nombre"] = nombre });
        }

        /// <summary>
        /// Equipo nuevo (anidado) del grupo, con sus fechas.
        /// </summary>
        public static JObject Equipo(int grupo, string numEconomico, int servicioTipo = 1)
        {
            // Both dates are fixed, so the payload does not depend on the clock; servicioTipo
            // defaults to 1.
            return Anidado(new JObject
            {
                ["idEquipoGrupo"] = grupo, ["numEconomico"] = numEconomico, ["idServicioTipo"] = servicioTipo,
                ["fechaCompra"] = "2020-01-01T00:00:00", ["fechaUltServicio"] = "2020-01-01T00:00:00"
            });
        }

        public int IdEquipo(int grupo, string numEconomico, int servicioTipo = 1)
        {
            return Id(Ruta + "equipos/", Equipo(grupo, numEconomico, servicioTipo));
        }

        /// <summary>
        /// Licencia nueva (anidada) de un sistema de una marca nueva, del tipo dado.
        /// </summary>
        public JObject Licencia(int tipoLicencia, int activaciones = 0)
        {
            // Each call creates a new brand with idServicioTipo 4 and a new system on it, so no
            // two licences share a system.
            int marca = Id("api/maintenance/marcas/", new JObject { ["nombre"] = "Marca de software", ["idServicioTipo"] = 4 });
            int sistema = Id(Ruta + "sistemas/", new JObject { ["nombre"] = "Sistema", ["idMarca"] = marca });
            return Anidado(new JObject
            {
                ["idSistema"] = sistema, ["idTipoLicencia"] = tipoLicencia, ["cantActivacion"] = activaciones,
                ["adquisicion"] = "2024-01-01T00:00:00", ["activacion"] = "2024-01-01T00:00:00", ["vencimiento"] = "2030-01-01T00:00:00"
            });
        }

        /// <summary>
        /// Artículo de Inventario con su costo promedio (el costo lo llevan los movimientos de Inventario; aquí se pone directo).
        /// </summary>
        public int Articulo(string nombre, decimal costoPromedio)
        {
            // Each call creates a new unit type, a base unit with factor 1 and a stock article in
            // that unit, all through the Inventory API.
            int tipo = Id("api/inventario/unidades-medida-tipo/", new JObject { ["nombre"] = "Cuenta" });
            int pieza = Id("api/inventario/unidades-medida/", new JObject { ["nombre"] = "Pieza", ["idUnidadMedidaTipo"] = tipo, ["factor"] = 1, ["base"] = true });
            int articulo = Id("api/inventory/articulos-stock/", new JObject
            {
                ["nombre"] = nombre, ["descripcion"] = "", ["gtin"] = "", ["idUnidadMedida"] = pieza, ["metodoValuacion"] = "N"
            });
            // The cost update runs on its own connection with no transaction, so it is not part of
            // any test's transaction.
            IDbConnection conexion = DataServices.OpenConnection();
            try
            {
                var costo = new SentenceSQL("UPDATE Inventory.ArticulosStock SET CostoPromedio = @Costo WHERE IdArticuloStock = @Id", conexion, null);
                costo.Parameters.Add("@Costo", DbType.Decimal).Value = costoPromedio;
                costo.Parameters.Add("@Id", DbType.Int32).Value = articulo;
                costo.Execute();
            }
            finally
            {
                // The connection is closed even when Execute throws.
                DataServices.CloseConnection(conexion);
            }
            return articulo;
        }

        public int Refaccion(string nombre, int articulo, bool exigirDevolucion = false)
        {
            // The single linked article is sent with State ADDED and marked predeterminado;
            // exigirDevolucion defaults to false.
            return Id(Ruta + "refacciones/", new JObject
            {
                ["nombre"] = nombre, ["idServicioTipo"] = 1, ["exigirDevolucion"] = exigirDevolucion,
                ["articulos"] = new JArray(new JObject { ["idArticuloStock"] = articulo, ["predeterminado"] = true, ["State"] = "ADDED" })
            });
        }

        public JObject Documento(string ruta, JObject campos)
        {
            var doc = (JObject)Enviar(HttpMethod.Get, ruta + "create", null);
            // Unlike Nuevo, no code or company is merged; only idSucursal 1 is set, and it is set
            // before campos so campos can override it.
            doc["idSucursal"] = 1;
            doc.Merge(campos);
            return (JObject)Enviar(HttpMethod.Post, ruta + "update", doc);
        }

        public JObject Leer(string ruta, string id)
        {
            // The id goes into the query string as given.
            return (JObject)Enviar(HttpMethod.Get, ruta + "get-detail?documentID=" + id, null);
        }

        public HttpResponseMessage Paso(string ruta, string id, int paso)
        {
            // Posts an empty JSON object and returns the raw response, so callers can check a step
            // that fails.
            return Pedir(HttpMethod.Post, ruta + "next-step?documentID=" + id + "&idWorkflowStep=" + paso, new JObject());
        }

        public void Avanzar(string ruta, string id, int paso)
        {
            HttpResponseMessage r = Paso(ruta, id, paso);
            // On failure, the message carries the route, the step number and the response body.
            Assert.True(r.IsSuccessStatusCode, ruta + " paso " + paso + ": " + r.Content.ReadAsStringAsync().Result);
        }

        public JToken Enviar(HttpMethod metodo, string ruta, JToken cuerpo)
        {
            HttpResponseMessage r = Pedir(metodo, ruta, cuerpo);
            string respuesta = r.Content.ReadAsStringAsync().Result;
            // A non-success status fails the test with the response body in the message.
            Assert.True(r.IsSuccessStatusCode, ruta + ": " + respuesta);
            // An empty or whitespace body yields null instead of a parse error.
            return respuesta.Trim() == string.Empty ? null : JToken.Parse(respuesta);
        }

        public string Error(HttpMethod metodo, string ruta, JToken cuerpo)
        {
            HttpResponseMessage r = Pedir(metodo, ruta, cuerpo);
            // The reverse of Enviar: the call must fail, and the body is returned so tests can
            // check the error text.
            Assert.False(r.IsSuccessStatusCode, ruta + " no falló");
            return r.Content.ReadAsStringAsync().Result;
        }

        private HttpResponseMessage Pedir(HttpMethod metodo, string ruta, JToken cuerpo)
        {
            var pedido = new HttpRequestMessage(metodo, ruta);
            // With no body, no Content is set, so GET and DELETE requests go out empty; a body is
            // sent as compact UTF-8 JSON.
            if (cuerpo != null)
                pedido.Content = new StringContent(cuerpo.ToString(Newtonsoft.Json.Formatting.None), Encoding.UTF8, "application/json");
            // .Result blocks the test thread until the response arrives.
            return Client.SendAsync(pedido).Result;
        }
    }
}
