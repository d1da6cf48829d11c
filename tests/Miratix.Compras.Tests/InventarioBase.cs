/*
 * Builds one shared set of inventory data through the HTTP API and gives tests helpers to create
 * catalogs, draft documents and articles, move documents through workflow steps, and read stock.
 * De returns a single instance under a lock, so the setup requests in the constructor run once per
 * test process and every later caller gets the same ids. The constructor logs in, then creates
 * records in an order where each step needs ids from earlier ones: unit type before units, area
 * before warehouses and before opening its cut. Every request goes through Enviar, which asserts
 * success. Guardar and Documento both fetch a blank object from "create", fill it and post it to
 * "update".
 */
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.Compras.Tests
{
    /// <summary>
    /// Datos de inventario que comparten las pruebas (se crean una vez por la API): unidades pieza y caja (10 piezas), un
    /// área con su corte abierto y dos almacenes donde el usuario puede hacer entradas y salidas, conceptos de entrada y
    /// salida y los conceptos por etiqueta que piden los traspasos. Cada prueba crea sus artículos.
    /// </summary>
    internal sealed class InventarioBase
    {
        /// <summary>
        /// Null until the first call to De; after that it holds the fixture that every test class
        /// shares.
        /// </summary>
        private static InventarioBase unica;
        private static readonly object candado = new object();

        public readonly HttpClient Client;
        public readonly Guid Sesion;
        public readonly int IdUsuario, Pieza, Caja, Area, Almacen1, Almacen2, ConceptoEntrada, ConceptoSalida;

        public static InventarioBase De(MiratixHost host)
        {
            // The lock keeps two tests that start together from both building the fixture. If the
            // constructor throws, unica stays null and the next call tries the whole setup again.
            lock (candado)
                return unica ?? (unica = new InventarioBase(host));
        }

        private InventarioBase(MiratixHost host)
        {
            Client = host.Entrar();
            // Login uses a separate client so the user id and session id can be read from the
            // login response; all other requests use Client.
            JObject sesion = JObject.Parse(host.Factory.CreateClient()
                .GetStringAsync("api/kernel/security/usuarios/login?userName=admin&password=admin&workstation=PRUEBAS").Result);
            IdUsuario = (int)sesion["user"]["identity"];
            Sesion = (Guid)sesion["sessionID"];
            // Both units share this type, so Caja can be converted to Pieza: Pieza is the base
            // with factor 1 and Caja has factor 10, so 2 Caja equal 20 Pieza.
            int tipo = Id(Guardar("api/inventario/unidades-medida-tipo/", new JObject { ["nombre"] = "Cuenta" }));
            Pieza = Id(Guardar("api/inventario/unidades-medida/", new JObject { ["nombre"] = "Pieza", ["idUnidadMedidaTipo"] = tipo, ["factor"] = 1, ["base"] = true }));
            Caja = Id(Guardar("api/inventario/unidades-medida/", new JObject { ["nombre"] = "Caja", ["idUnidadMedidaTipo"] = tipo, ["factor"] = 10 }));
            Area = Id(Guardar("api/inventario/areas/", new JObject { ["nombre"] = "Piso" }));
            Almacen1 = Almacen(Area, "Principal");
            Almacen2 = Almacen(Area, "Secundario");
            // The request needs the area id, so it comes after the area is created; its response
            // is ignored, and Enviar only checks that it succeeded.
            Enviar(HttpMethod.Get, "api/inventario/areas/abrir-corte?idArea=" + Area + "&idTurno=0&idUsuario=" + IdUsuario, null);
            ConceptoEntrada = Id(Guardar("api/inventario/conceptos/", new JObject { ["nombre"] = "Compra", ["tipo"] = "E" }));
            ConceptoSalida = Id(Guardar("api/inventario/conceptos/", new JObject { ["nombre"] = "Consumo", ["tipo"] = "S" }));
            // These concepts are named after their tags and flagged automatic; their ids are not
            // kept.
            foreach (string tag in new[] { "INVENTORY_SAL_TRASPASO", "INVENTORY_ENT_TRASPASO", "INVENTORY_TRASPASO_TRANSFERENCIA" })
                Guardar("api/inventario/conceptos/", new JObject { ["nombre"] = tag, ["tag"] = tag, ["automatico"] = true });
        }

        public static int Id(JToken info)
        {
            // Reads the new record's id from the "identity" property; a response without it makes
            // the cast throw.
            return (int)info["identity"];
        }

        public static string Codigo()
        {
            // "I" plus the first 9 hex digits of a new GUID gives a 10-character code such as
            // "I3f2a9c01b", which makes clashes between runs unlikely.
            return "I" + Guid.NewGuid().ToString("N").Substring(0, 9);
        }

        /// <summary>Almacén del área con acceso de entrada y salida para el usuario.</summary>
        public int Almacen(int area, string nombre)
        {
            int id = Id(Guardar("api/inventario/almacenes/", new JObject { ["nombre"] = nombre, ["idArea"] = area }));
            // The body is a list of members; this gives the fixture's user both entry and exit
            // rights on the new warehouse.
            Enviar(HttpMethod.Post, "api/inventario/almacenes/add-members?idAlmacen=" + id,
                new JArray(new JObject { ["ID"] = IdUsuario, ["Entrada"] = true, ["Salida"] = true }));
            return id;
        }

        public int Articulo(bool lotes = false, string metodo = "N")
        {
            // The article's base unit is Pieza; lotes and metodo set its lot handling and
            // valuation method, with "N" as the default.
            return Id(Guardar("api/inventory/articulos-stock/", new JObject
            {
                ["nombre"] = "Artículo", ["descripcion"] = "", ["gtin"] = "", ["origen"] = "", ["idUnidadMedida"] = Pieza,
                ["manejaLotes"] = lotes, ["metodoValuacion"] = metodo
            }));
        }

        public JToken Enviar(HttpMethod metodo, string ruta, JToken cuerpo)
        {
            var pedido = new HttpRequestMessage(metodo, ruta);
            if (cuerpo != null)
                pedido.Content = new StringContent(cuerpo.ToString(), Encoding.UTF8, "application/json");
            // Blocks on the async calls, so each helper finishes its request before it returns.
            HttpResponseMessage r = Client.SendAsync(pedido).Result;
            string respuesta = r.Content.ReadAsStringAsync().Result;
            // On failure the message carries the route and the server's reply, so the test output
            // shows why the call was rejected.
            Assert.True(r.IsSuccessStatusCode, ruta + ": " + respuesta);
            // An empty or blank reply returns null, so callers that cast the result to JObject get
            // null.
            return respuesta.Trim() == string.Empty ? null : JToken.Parse(respuesta);
        }

        /// <summary>Error que la ruta contesta (400) en lugar de hacer el trabajo.</summary>
        public string Error(HttpMethod metodo, string ruta, JToken cuerpo)
        {
            var pedido = new HttpRequestMessage(metodo, ruta);
            if (cuerpo != null)
                pedido.Content = new StringContent(cuerpo.ToString(), Encoding.UTF8, "application/json");
            HttpResponseMessage r = Client.SendAsync(pedido).Result;
            // Passes on any non-success status, not only 400, and returns the body so the caller
            // can check the error text.
            Assert.False(r.IsSuccessStatusCode, ruta + " no falló");
            return r.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Alta de un catálogo: lo que da "create" con el código, la sucursal 1 y los campos dados.</summary>
        public JObject Guardar(string ruta, JObject campos)
        {
            var info = (JObject)Enviar(HttpMethod.Get, ruta + "create", null);
            // Code, company and branch are set before Merge, so values in campos replace them.
            info["code"] = Codigo();
            info["idCompany"] = 1;
            info["idBranch"] = 1;
            info.Merge(campos);
            // Returns the object the server sends back after saving, which includes the new
            // identity.
            return (JObject)Enviar(HttpMethod.Post, ruta + "update", info);
        }

        /// <summary>Documento en borrador con sus partidas; devuelve el documento guardado.</summary>
        public JObject Documento(string ruta, JObject campos, params JObject[] partidas)
        {
            var doc = (JObject)Enviar(HttpMethod.Get, ruta + "create", null);
            doc["idSucursal"] = 1;
            doc.Merge(campos);
            // Marks each line as added so the server inserts it; the passed objects themselves are
            // changed.
            foreach (JObject p in partidas)
                p["State"] = "ADDED";
            // Replaces any details that "create" returned with exactly the given lines.
            doc["details"] = new JArray(partidas);
            return (JObject)Enviar(HttpMethod.Post, ruta + "update", doc);
        }

        public void Avanzar(string ruta, JObject doc, int paso, JObject datos = null)
        {
            // The document id and target step go in the query string; an empty JSON object is sent
            // when no data is given.
            Enviar(HttpMethod.Post, ruta + "next-step?documentID=" + (string)doc["identity"] + "&idWorkflowStep=" + paso, datos ?? new JObject());
        }

        public void Regresar(string ruta, JObject doc)
        {
            Enviar(HttpMethod.Post, ruta + "previous-step?documentID=" + (string)doc["identity"], new JObject());
        }

        /// <summary>Disponible, apartado y en tránsito del artículo en el almacén (unidades base).</summary>
        public decimal[] Stock(int almacen, int articulo)
        {
            JToken s = Enviar(HttpMethod.Get, "api/inventario/almacenes/stock?idAlmacen=" + almacen + "&idArticuloStock=" + articulo, null);
            // Order is available, reserved, in transit; for example, after one entry of 30 pieces
            // and no other moves, a test would expect {30, 0, 0}.
            return new[] { (decimal)s["disponible"], (decimal)s["apartado"], (decimal)s["transito"] };
        }

        /// <summary>Entrada aplicada de una partida en piezas al costo dado.</summary>
        public JObject Entrar(int almacen, int articulo, decimal cantidad, decimal costo)
        {
            JObject e = Documento("api/inventario/entradas/", new JObject { ["idAlmacen"] = almacen, ["idConcepto"] = ConceptoEntrada },
                new JObject { ["IdArticuloStock"] = articulo, ["Cantidad"] = cantidad, ["IdUnidadMedida"] = Pieza, ["CostoUnitario"] = costo });
            // Step 1 applies the entry; the returned object is the one saved before this step, so
            // it still shows the draft's fields.
            Avanzar("api/inventario/entradas/", e, 1);
            return e;
        }
    }
}
