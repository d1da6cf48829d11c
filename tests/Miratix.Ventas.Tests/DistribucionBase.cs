/*
 * Builds one shared set of inventory, sales, accounting, credit and Distribución records through
 * the test host's HTTP API, and offers helpers that send requests against it. De hands out a
 * single instance created under a lock. The constructor logs in and then creates the records in
 * dependency order, keeping each identity in a readonly field that later steps and the test
 * classes read. Most records go through Guardar, which fetches a "create" template, stamps a fresh
 * code and company and branch 1, merges the given fields and posts "update". Configuracion changes
 * an existing setting only when its check finds it empty, except the distribution branch, which it
 * always rewrites.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using Miratix.Business.Distribucion;
using Miratix.Data;
using Miratix.Kernel;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.Ventas.Tests
{
    /// <summary>
    /// Lo que una ruta de Distribución necesita para cargar, repartir, cobrar y contar, dado de alta una vez por las rutas del
    /// programa: inventario (área con corte abierto, almacén de carga con existencia, conceptos por etiqueta y por código,
    /// meta-almacenes de llenos, vacíos y vales), la configuración de venta, contabilidad y crédito de la empresa y sucursal 1,
    /// y en Distribución la célula, el cliente, el producto en su gama, las rutas de preventa y reparto, el tipo de conteo de
    /// llenos y la forma de venta con su tipo de pago. La configuración que ya tenga la base se respeta.
    /// </summary>
    internal sealed class DistribucionBase
    {
        /// <summary>
        /// The single instance, null until the first De call finishes building it.
        /// </summary>
        private static DistribucionBase unica;
        /// <summary>
        /// Guards the build so test classes running in parallel cannot create the whole data set
        /// twice.
        /// </summary>
        private static readonly object candado = new object();

        /// <summary>
        /// Authenticated client from host.Entrar; every Enviar overload sends through it.
        /// </summary>
        public readonly HttpClient Client;
        public readonly Guid Sesion;
        /// <summary>
        /// Identities of the records created by the constructor; Divisa is the accounting currency
        /// that Configuracion returns.
        /// </summary>
        public readonly int IdUsuario, Pieza, Area, Carga, Llenos, Vales, ConceptoEntrada, Celula, Cliente, ClienteVentas, Producto,
            ArticuloStock, Gama, RutaPreventa, TipoConteo, FormaVenta, TipoPago, Divisa;

        /// <summary>Los orígenes de datos de los pedidos de Dorrivan (JobCancelarFacturasRechazadas) son la misma base.</summary>
        [ModuleInitializer]
        internal static void OrigenesDeDatos()
        {
            // The module initializer runs before any other code in the assembly, so data sources 1
            // to 4 point at the test database. A connection string already set in the environment
            // is kept.
            for (int i = 1; i <= 4; i++)
                if (Environment.GetEnvironmentVariable("DataSources__" + i + "__ConnectionString") == null)
                    Environment.SetEnvironmentVariable("DataSources__" + i + "__ConnectionString", MiratixHost.ConnectionString());
        }

        public static DistribucionBase De(MiratixHost host)
        {
            // The first caller builds the instance and every later caller gets the same one. If
            // the constructor throws, unica stays null and the next call tries again.
            lock (candado)
                return unica ?? (unica = new DistribucionBase(host));
        }

        private DistribucionBase(MiratixHost host)
        {
            Client = host.Entrar();
            // A second login on a fresh client supplies the user identity and session ID, which
            // TipoPagoService and the warehouse and business-unit grants need.
            JObject sesion = JObject.Parse(host.Factory.CreateClient()
                .GetStringAsync("api/kernel/security/usuarios/login?userName=admin&password=admin&workstation=PRUEBAS").Result);
            IdUsuario = (int)sesion["user"]["identity"];
            Sesion = (Guid)sesion["sessionID"];

            // A unit type, then the base unit Pieza with factor 1, which later serves as load,
            // content and stock unit of the product.
            int tipo = Id(Guardar("api/inventario/unidades-medida-tipo/", new JObject { ["nombre"] = "Cuenta" }));
            Pieza = Id(Guardar("api/inventario/unidades-medida/", new JObject { ["nombre"] = "Pieza", ["idUnidadMedidaTipo"] = tipo, ["factor"] = 1, ["base"] = true }));
            Area = Id(Guardar("api/inventario/areas/", new JObject { ["nombre"] = "Distribución" }));
            // The area needs an open cut before inventory documents are posted in it; turno 0 is
            // passed as is.
            Enviar(HttpMethod.Get, "api/inventario/areas/abrir-corte?idArea=" + Area + "&idTurno=0&idUsuario=" + IdUsuario, null);
            // Carga also gets in and out access for the user, through Almacen.
            Carga = Almacen("Carga");
            ConceptoEntrada = Id(Guardar("api/inventario/conceptos/", new JObject { ["nombre"] = "Compra", ["tipo"] = "E" }));
            // Guardar always creates new rows with fresh codes, so every run adds these tagged
            // concepts again. The coded concepts below go through PorCodigo and are reused if
            // branch 1 already has them.
            foreach (string tag in new[] { "INVENTORY_SAL_TRASPASO", "INVENTORY_ENT_TRASPASO", "DISTRIBUTION_CARGA_PEDIDO", "DISTRIBUTION_CARGA_COMPLEMENTO" })
                Guardar("api/inventario/conceptos/", new JObject { ["nombre"] = tag, ["tag"] = tag, ["automatico"] = true });
            Guardar("api/inventario/conceptos/", new JObject { ["nombre"] = "Venta", ["tag"] = "SALES_SALIDA_VENTA", ["tipo"] = "S", ["automatico"] = true });
            foreach (string concepto in new[] { "DISTRIBUTION_CONTEO_VALES_RECH", "DISTRIBUTION_CONTEO_VACIOS", "DISTRIBUTION_ACEPTAR_VALE" })
                PorCodigo("api/inventario/conceptos/", concepto, new JObject { ["nombre"] = concepto });
            // The VACIOS warehouse is only made sure to exist; its identity is not kept.
            Llenos = MetaAlmacen("LLENOS");
            MetaAlmacen("VACIOS");
            Vales = MetaAlmacen("VALES");
            // Configuracion reads Area and Carga, so it has to run after both are set.
            Divisa = Configuracion();

            // The cell's area is a 0.02-degree square centred on the client's coordinates below.
            Celula = Id(Guardar("api/distribucion/celulas/", new JObject { ["nombre"] = "Centro", ["area"] = Poligono(20.67, -103.35) }));
            // One code serves the sales client and its debtor. The barcode is "750" plus the code
            // minus its first three characters: a 10-character code leaves 7, giving 10 digits and
            // letters in total.
            string codigo = Codigo();
            JObject cliente = Guardar("api/distribucion/clientes/", new JObject
            {
                ["idCelula"] = Celula, ["codigoBarras"] = "750" + codigo.Substring(3),
                ["clienteVentas"] = new JObject
                {
                    ["code"] = codigo, ["nombre"] = "Tienda " + codigo, ["latitud"] = 20.67, ["longitud"] = -103.35, ["deudor"] = new JObject { ["code"] = codigo }
                }
            });
            // Cliente is the Distribución client; the reply also carries the sales client it
            // created, kept as ClienteVentas.
            Cliente = Id(cliente);
            ClienteVentas = (int)cliente["idClienteVentas"];
            string articulo = Codigo();
            // One request creates the product, its article and its stock article; the stock
            // article's identity is read back from the nested reply.
            JObject producto = Guardar("api/distribucion/productos/", new JObject
            {
                ["contenido"] = 12, ["idUnidadCarga"] = Pieza, ["idUnidadContenido"] = Pieza,
                ["articulo"] = new JObject
                {
                    ["idUnidadMedida"] = Pieza,
                    ["articuloStock"] = new JObject
                    {
                        ["code"] = articulo, ["nombre"] = "Refresco " + articulo, ["descripcion"] = "", ["gtin"] = "", ["origen"] = "",
                        ["idUnidadMedida"] = Pieza, ["metodoValuacion"] = "N"
                    }
                }
            });
            Producto = Id(producto);
            ArticuloStock = (int)producto["articulo"]["idArticuloStock"];
            Gama = Id(Guardar("api/distribucion/gamas/", new JObject { ["nombre"] = "Gama" }));
            // The product joins the gama, the preventa route uses that gama, and the cell joins
            // the route.
            Enviar(HttpMethod.Post, "api/distribucion/gamas/add-members?idGama=" + Gama, new JArray(new JObject { ["ID"] = Producto }));
            RutaPreventa = Id(Guardar("api/distribucion/rutas-preventa/", new JObject { ["tipoReparto"] = "F", ["idGama"] = Gama }));
            Enviar(HttpMethod.Post, "api/distribucion/rutas-preventa/add-members?idRutaPreventa=" + RutaPreventa, new JArray(new JObject { ["ID"] = Celula }));
            TipoConteo = Id(Guardar("api/distribucion/tipos-conteos/", new JObject { ["nombre"] = "Llenos", ["tag"] = "CONT_VAL_RECH" }));
            // Built from the "create" template by hand, so the code, company and branch are set
            // explicitly before posting "update".
            JObject forma = (JObject)Enviar(HttpMethod.Get, "api/distribucion/formas-ventas/create", null);
            forma.Merge(new JObject { ["code"] = Codigo(), ["nombre"] = "Contado", ["idCompany"] = 1, ["idBranch"] = 1, ["idTipoConteo"] = TipoConteo });
            FormaVenta = Id(Enviar(HttpMethod.Post, "api/distribucion/formas-ventas/update", forma));
            // Ningún controlador da de alta tipos de pago (se guardan con el servicio de la parte) ni los liga a la forma de venta.
            IDbConnection cn = DataServices.OpenConnection();
            // The connection is closed in finally even if saving the payment type fails.
            try
            {
                // Create yields an empty payment type; Update saves it and returns its identity.
                var tipoPago = new TipoPagoService(Sesion, cn).Create();
                tipoPago.Code = Codigo();
                tipoPago.Nombre = "Efectivo";
                tipoPago.Afectacion = "E";
                tipoPago.IdCompany = 1;
                tipoPago.IdBranch = 1;
                TipoPago = new TipoPagoService(Sesion, cn).Update(tipoPago).Identity;
            }
            finally
            {
                DataServices.CloseConnection(cn);
            }
            // Links the sale form to its payment type directly in the table.
            Sql("INSERT INTO Distribution.FormasVentasTiposPagos (IdFormaVenta, IdTipoPago) VALUES (@f, @t)", ("@f", FormaVenta), ("@t", TipoPago));
            // Stocks Carga with 1000 pieces at unit cost 7, then moves the entry to workflow step
            // 1.
            JObject entrada = Documento("api/inventario/entradas/", new JObject { ["idAlmacen"] = Carga, ["idConcepto"] = ConceptoEntrada },
                new JObject { ["IdArticuloStock"] = ArticuloStock, ["Cantidad"] = 1000, ["IdUnidadMedida"] = Pieza, ["CostoUnitario"] = 7 });
            Avanzar("api/inventario/entradas/", (string)entrada["identity"], 1);
        }

        /// <summary>Venta (unidad de negocio con acceso, tipo de precio, divisa), contabilidad (divisa y RFC de la empresa) y
        /// crédito (forma de pago 01 y caja de la sucursal) de la empresa y sucursal 1, y el área de inventario de la sucursal.</summary>
        private int Configuracion()
        {
            JObject contable = (JObject)Enviar(HttpMethod.Get, "api/contabilidad/empresas/get-detail-id?itemID=1", null);
            // The company's accounting is posted only when the currency is 0 or the RFC is empty;
            // otherwise it is left untouched.
            if ((int)contable["idDivisa"] == 0 || (string)contable["contribuyente"]["rfc"] == string.Empty)
            {
                if ((int)contable["idDivisa"] == 0)
                    contable["idDivisa"] = Id(Guardar("api/contabilidad/divisas/", new JObject { ["nombre"] = "Peso", ["decimales"] = 2 }));
                var contribuyente = (JObject)contable["contribuyente"];
                if ((string)contribuyente["rfc"] == string.Empty)
                    contribuyente.Merge(new JObject { ["rfc"] = "DIS010101AAA", ["razonSocial"] = "Distribuidora SA", ["code"] = Codigo(), ["idCompany"] = 1, ["idBranch"] = 1 });
                // Reassigned to the saved reply, so the currency returned at the end is the one
                // stored.
                contable = (JObject)Enviar(HttpMethod.Post, "api/contabilidad/empresas/update", contable);
            }
            // The sales branch gets the accounting currency only when its base currency is 0.
            Actualizar("api/ventas/sucursales/", 1, s => (int)s["idDivisaBase"] == 0, s => s["idDivisaBase"] = contable["idDivisa"]);
            // Actualizar merges idBranch 1 before this change runs, so this merge turns it back to
            // 0.
            Actualizar("api/ventas/empresas/", 1, e => (string)e["tipoPrecio"] == string.Empty, e => e.Merge(new JObject { ["tipoPrecio"] = "L", ["idBranch"] = 0 }));
            // If the user has no business unit in branch 1, creates one over Area and Carga and
            // adds the user to it.
            if (!((JArray)Enviar(HttpMethod.Get, "api/ventas/unidades-negocio/user-access?idSucursal=1&idUsuario=" + IdUsuario, null)).Any())
            {
                int unidad = Id(Guardar("api/ventas/unidades-negocio/", new JObject { ["nombre"] = "Reparto", ["idArea"] = Area, ["idAlmacen"] = Carga }));
                Enviar(HttpMethod.Post, "api/ventas/unidades-negocio/add-members?idUnidadNegocio=" + unidad, new JArray(new JObject { ["ID"] = IdUsuario }));
            }
            // Payment form "01" is created, with a new base payment form, only when the lookup
            // returns null.
            if (PorCodigo("api/credito/formaspago/", "01") == null)
                PorCodigo("api/credito/formaspago/", "01", new JObject
                {
                    ["nombre"] = "Efectivo", ["idFormaPagoBase"] = Id(Guardar("api/contabilidad/formas-pago/", new JObject { ["nombre"] = "Efectivo" }))
                });
            Actualizar("api/credito/sucursales/", 1, s => (int)s["idCajaPredeterminada"] == 0,
                s => s["idCajaPredeterminada"] = Id(Guardar("api/credito/cajas/", new JObject { ["nombre"] = "Caja de reparto" })));
            // The check always passes, so each run points the distribution branch at this run's
            // Area and empties areaDistribucion.
            Actualizar("api/distribucion/sucursales/", 1, s => true, s => s.Merge(new JObject { ["idAreaInventario"] = Area, ["areaDistribucion"] = "" }));
            return (int)contable["idDivisa"];
        }

        /// <summary>
        /// Reads the record by id and, when falta says something is missing, merges company and
        /// branch 1 first, so that cambio can still override them, and then posts "update".
        /// </summary>
        private void Actualizar(string ruta, int id, Func<JObject, bool> falta, Action<JObject> cambio)
        {
            var info = (JObject)Enviar(HttpMethod.Get, ruta + "get-detail-id?itemID=" + id, null);
            if (!falta(info))
                return;
            info.Merge(new JObject { ["idCompany"] = 1, ["idBranch"] = 1 });
            cambio(info);
            Enviar(HttpMethod.Post, ruta + "update", info);
        }

        public static int Id(JToken info)
        {
            return (int)info["identity"];
        }

        public static string Codigo()
        {
            // "D" plus the first 9 hex characters of a new GUID: 10 characters, random enough that
            // runs do not repeat codes.
            return "D" + Guid.NewGuid().ToString("N").Substring(0, 9);
        }

        public static JArray Poligono(double lat, double lng)
        {
            // Four corners at plus and minus 0.01 degrees, not closed by repeating the first. For
            // 20.67, -103.35 the latitude runs from 20.66 to 20.68 and the longitude from -103.36
            // to -103.34.
            return new JArray(new JObject { ["lat"] = lat - 0.01, ["lng"] = lng - 0.01 }, new JObject { ["lat"] = lat + 0.01, ["lng"] = lng - 0.01 },
                new JObject { ["lat"] = lat + 0.01, ["lng"] = lng + 0.01 }, new JObject { ["lat"] = lat - 0.01, ["lng"] = lng + 0.01 });
        }

        private int Almacen(string nombre)
        {
            // Each warehouse belongs to Area and gets the user's access grant at once.
            int id = Id(Guardar("api/inventario/almacenes/", new JObject { ["nombre"] = nombre, ["idArea"] = Area }));
            Acceso(id);
            return id;
        }

        /// <summary>Entradas y salidas del usuario en el almacén (el de cada ruta de reparto lo crea su catálogo).</summary>
        public void Acceso(int almacen)
        {
            Enviar(HttpMethod.Post, "api/inventario/almacenes/add-members?idAlmacen=" + almacen,
                new JArray(new JObject { ["ID"] = IdUsuario, ["Entrada"] = true, ["Salida"] = true }));
        }

        /// <summary>El almacén de la sucursal en el meta-almacén con el código dado (los busca por código ConteoService y ValeService).</summary>
        private int MetaAlmacen(string codigo)
        {
            // Reuses branch 1's warehouse in this meta-warehouse when the function returns a
            // positive int. Null, DBNull or 0 fall through to creating one.
            object almacen = Escalar("SELECT Inventory.fxMetaAlmacenImp(1, @c)", ("@c", codigo));
            if (almacen is int a && a > 0)
                return a;
            int id = Almacen(codigo);
            // The meta-warehouse itself is found by code or created, and the new warehouse is
            // attached to it for branch 1.
            int meta = Id(PorCodigo("api/inventario/meta-almacenes/", codigo, new JObject { ["nombre"] = codigo }));
            Enviar(HttpMethod.Post, "api/inventario/meta-almacenes/add-almacen?idMetaAlmacen=" + meta + "&idSucursal=1&idAlmacen=" + id, null);
            return id;
        }

        /// <summary>El elemento del catálogo con el código en la sucursal 1; sin campos, null si no existe; con campos, lo da de alta.</summary>
        private JObject PorCodigo(string ruta, string codigo, JObject campos = null)
        {
            // Counts as found only with a success status, a non-blank body and an identity above
            // 0.
            HttpResponseMessage r = Enviar(HttpMethod.Get, ruta + "get-detail-code?idBranch=1&code=" + codigo, null, out string respuesta);
            if (r.IsSuccessStatusCode && respuesta.Trim() != string.Empty && Id(JToken.Parse(respuesta)) > 0)
                return JObject.Parse(respuesta);
            if (campos == null)
                return null;
            var info = (JObject)Enviar(HttpMethod.Get, ruta + "create", null);
            info.Merge(new JObject { ["code"] = codigo, ["idCompany"] = 1, ["idBranch"] = 1 });
            // The given fields are merged last, so they win over the code, company and branch.
            info.Merge(campos);
            return (JObject)Enviar(HttpMethod.Post, ruta + "update", info);
        }

        /// <summary>Una ruta de reparto nueva que carga del almacén de carga y vende lo no asignado al cliente de venta.</summary>
        public JObject RutaReparto()
        {
            // Each call creates a new route. The server's reply carries the route's own warehouse,
            // which then gets the user's access, and the cell joins the route.
            JObject ruta = Guardar("api/distribucion/rutas-reparto/", new JObject
            {
                ["nombre"] = "Reparto", ["tipoRuta"] = "R", ["idAlmacenCarga"] = Carga, ["idClienteGenerico"] = ClienteVentas
            });
            Acceso((int)ruta["idAlmacen"]);
            Enviar(HttpMethod.Post, "api/distribucion/rutas-reparto/add-members?idRutaReparto=" + Id(ruta), new JArray(new JObject { ["ID"] = Celula }));
            return ruta;
        }

        public decimal[] Stock(int almacen)
        {
            JToken s = Enviar(HttpMethod.Get, "api/inventario/almacenes/stock?idAlmacen=" + almacen + "&idArticuloStock=" + ArticuloStock, null);
            // An empty reply counts as no stock; otherwise returns available and reserved, in that
            // order.
            return s == null ? new[] { 0m, 0m } : new[] { (decimal)s["disponible"], (decimal)s["apartado"] };
        }

        public JToken Enviar(HttpMethod metodo, string ruta, JToken cuerpo)
        {
            HttpResponseMessage r = Enviar(metodo, ruta, cuerpo, out string respuesta);
            // A failed status fails the test with the route and response body. A blank body
            // returns null instead of being parsed.
            Assert.True(r.IsSuccessStatusCode, ruta + ": " + respuesta);
            return respuesta.Trim() == string.Empty ? null : JToken.Parse(respuesta);
        }

        public string Error(HttpMethod metodo, string ruta, JToken cuerpo)
        {
            HttpResponseMessage r = Enviar(metodo, ruta, cuerpo, out string respuesta);
            // The opposite check: the call must fail, and the body is returned so tests can look
            // for the error message.
            Assert.False(r.IsSuccessStatusCode, ruta + " no falló");
            return respuesta;
        }

        private HttpResponseMessage Enviar(HttpMethod metodo, string ruta, JToken cuerpo, out string respuesta)
        {
            var pedido = new HttpRequestMessage(metodo, ruta);
            // JSON content is attached only when there is a body.
            if (cuerpo != null)
                pedido.Content = new StringContent(cuerpo.ToString(), Encoding.UTF8, "application/json");
            HttpResponseMessage r = Client.SendAsync(pedido).Result;
            // The body is read whatever the status, so callers can report or inspect it.
            respuesta = r.Content.ReadAsStringAsync().Result;
            return r;
        }

        public JObject Guardar(string ruta, JObject campos)
        {
            var info = (JObject)Enviar(HttpMethod.Get, ruta + "create", null);
            // Code, company and branch are set before the merge, so campos may override them, as
            // the "empresas" and "sucursales" catalogs in the controller tests do.
            info["code"] = Codigo();
            info["idCompany"] = 1;
            info["idBranch"] = 1;
            info.Merge(campos);
            return (JObject)Enviar(HttpMethod.Post, ruta + "update", info);
        }

        public JObject Documento(string ruta, JObject campos, params JObject[] partidas)
        {
            var doc = (JObject)Enviar(HttpMethod.Get, ruta + "create", null);
            doc["idSucursal"] = 1;
            doc.Merge(campos);
            foreach (JObject p in partidas)
            {
                // Marks each line as new with ID 0; the JObjects passed in are changed in place.
                p["ID"] = 0;
                p["State"] = "ADDED";
            }
            // Replaces whatever lines the template held with the given ones.
            doc["details"] = new JArray(partidas);
            return (JObject)Enviar(HttpMethod.Post, ruta + "update", doc);
        }

        public void Avanzar(string ruta, string id, int paso)
        {
            // Posts an empty JSON object as the body.
            Enviar(HttpMethod.Post, ruta + "next-step?documentID=" + id + "&idWorkflowStep=" + paso, new JObject());
        }

        public JObject Leer(string ruta, string id)
        {
            return (JObject)Enviar(HttpMethod.Get, ruta + "get-detail?documentID=" + id, null);
        }

        public static void Sql(string sentencia, params (string, object)[] parametros)
        {
            // A new connection for each call, closed by the using blocks; parameters are bound by
            // name.
            using (var cn = new SqlConnection(MiratixHost.ConnectionString()))
            using (var cmd = new SqlCommand(sentencia, cn))
            {
                foreach (var (nombre, valor) in parametros)
                    cmd.Parameters.AddWithValue(nombre, valor);
                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        public static object Escalar(string sentencia, params (string, object)[] parametros)
        {
            using (var cn = new SqlConnection(MiratixHost.ConnectionString()))
            using (var cmd = new SqlCommand(sentencia, cn))
            {
                foreach (var (nombre, valor) in parametros)
                    cmd.Parameters.AddWithValue(nombre, valor);
                cn.Open();
                // Returns the first column of the first row, or null when there is no row.
                return cmd.ExecuteScalar();
            }
        }
    }
}
