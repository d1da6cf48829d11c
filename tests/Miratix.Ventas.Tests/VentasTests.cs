/*
 * Drives the sales API end to end over HTTP and checks what the server returns. Every test shares
 * one host from the "Host" collection but gets its own logged-in client, which is released in
 * Dispose. Small helpers send requests and assert success or failure (Pedir, Enviar, Error),
 * create catalog records from each "create" template (Nuevo, Alta, Obtener), and build a priced
 * sale (Entorno, Cliente, Venta) that Aplicar moves through its workflow. Codes come from fresh
 * GUIDs, and most records are new on each call, so tests don't collide on codes. Records that must
 * be unique, such as currency MXN or the fiscal categories, are looked up first and created only
 * when missing.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Miratix.Business.Ventas;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.Ventas.Tests
{
    /// <summary>
    /// Ventas (016) por la API de Miratix.Web: catálogos, estructura comercial y documentos de api/ventas; una venta con
    /// precio de lista, descuentos del grupo e impuestos de la zona que se cobra de contado hasta quedar en cero; la salida
    /// del almacén y la devolución; el portal de clientes con su trabajo de la cola; terminales y unidades de negocio por
    /// usuario; los errores que revisa el código.
    /// </summary>
    [Collection("Host")]
    public class VentasTests : IDisposable
    {
        /// <summary>
        /// Prefix for every sales route; routes are relative, so they resolve against the client's
        /// base address.
        /// </summary>
        private const string Ventas = "api/ventas/";
        /// <summary>
        /// Shared fixture from the "Host" collection; it is also used to open other sessions (admin
        /// login, portal user).
        /// </summary>
        private readonly MiratixHost host;
        /// <summary>
        /// Session client for this test instance, obtained from host.Entrar and released in
        /// Dispose.
        /// </summary>
        private readonly HttpClient client;

        /// <summary>
        /// xUnit builds a new instance for each test method, injecting the collection fixture, so
        /// each test logs in with its own client.
        /// </summary>
        public VentasTests(MiratixHost host)
        {
            this.host = host;
            client = host.Entrar();
        }

        /// <summary>
        /// Runs after each test so the client opened by Entrar does not outlive its test.
        /// </summary>
        public void Dispose()
        {
            client.Dispose();
        }

        /// <summary>
        /// Appends the first 8 hex characters of a new GUID with no hyphens, so "V" becomes
        /// something like "V3f2a9c1b": nine characters, distinct on each call, which keeps the
        /// duplicate-code check from firing across runs.
        /// </summary>
        private static string Codigo(string prefijo)
        {
            return prefijo + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// Builds and sends the request without looking at the status, so callers choose whether
        /// success or failure is expected; a null body sends no content at all.
        /// </summary>
        private HttpResponseMessage Pedir(HttpMethod metodo, string ruta, JToken cuerpo)
        {
            var pedido = new HttpRequestMessage(metodo, ruta);
            // Only a body that is present is serialized as UTF-8 JSON with the application/json
            // content type.
            if (cuerpo != null)
                pedido.Content = new StringContent(cuerpo.ToString(), Encoding.UTF8, "application/json");
            // Blocks on the async send with .Result, so every helper is synchronous.
            return client.SendAsync(pedido).Result;
        }

        /// <summary>
        /// Sends a request and requires a success status; on failure the assertion message carries
        /// the route and the response body, which shows the server's error text.
        /// </summary>
        private JToken Enviar(HttpMethod metodo, string ruta, JToken cuerpo = null)
        {
            HttpResponseMessage r = Pedir(metodo, ruta, cuerpo);
            string respuesta = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, ruta + ": " + respuesta);
            // An empty or whitespace-only body (as from delete or change-status) returns null
            // instead of failing in JToken.Parse; anything else is parsed as JSON.
            return respuesta.Trim() == string.Empty ? null : JToken.Parse(respuesta);
        }

        private JToken Leer(string ruta)
        {
            return Enviar(HttpMethod.Get, ruta);
        }

        private JToken Post(string ruta, JToken cuerpo)
        {
            return Enviar(HttpMethod.Post, ruta, cuerpo);
        }

        /// <summary>El error (400) con que la ruta contesta en lugar de hacer el trabajo.</summary>
        private string Error(HttpMethod metodo, string ruta, JToken cuerpo)
        {
            // Requires a non-success status and hands back the raw body so the caller can search
            // for the expected message with Assert.Contains.
            HttpResponseMessage r = Pedir(metodo, ruta, cuerpo);
            Assert.False(r.IsSuccessStatusCode, ruta + " no falló");
            return r.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Lo que da "create" del catálogo con código, empresa y sucursal 1, y los campos dados.</summary>
        private JObject Nuevo(string ruta, JObject campos)
        {
            // Starts from the server's "create" template, so every field the catalog expects is
            // present.
            var info = (JObject)Leer(ruta + "create");
            // The code, company and branch are merged first; a later merge wins on the same
            // property.
            info.Merge(new JObject { ["code"] = Codigo("V"), ["idCompany"] = 1, ["idBranch"] = 1 });
            // The caller's fields go last, so they can replace the random code; the inventory
            // concepts pass their tag as code this way.
            info.Merge(campos);
            return info;
        }

        /// <summary>
        /// Saves the record built by Nuevo through "update" and returns the integer identity the
        /// server assigned.
        /// </summary>
        private int Alta(string ruta, JObject campos)
        {
            return (int)Post(ruta + "update", Nuevo(ruta, campos))["identity"];
        }

        /// <summary>
        /// Get-or-create by code at branch 0. If the lookup succeeds its identity is returned;
        /// otherwise the given object is completed and saved directly, without the "create"
        /// template. A second call with the same code then finds the first record instead of
        /// hitting the duplicate-code rule.
        /// </summary>
        private int Obtener(string ruta, string codigo, JObject alta)
        {
            // Any non-success status from the lookup is treated as "not found".
            HttpResponseMessage r = client.GetAsync(ruta + "get-detail-code?idBranch=0&code=" + codigo).Result;
            if (r.IsSuccessStatusCode)
                return (int)JToken.Parse(r.Content.ReadAsStringAsync().Result)["identity"];
            // Mutates the caller's object; callers pass a fresh JObject each time.
            alta.Merge(new JObject { ["code"] = codigo, ["idCompany"] = 1, ["idBranch"] = 0 });
            return (int)Post(ruta + "update", alta)["identity"];
        }

        /// <summary>
        /// Creates a new unit type and a base unit of factor 1 on each call; claveFiscal defaults
        /// to 0 when no fiscal category is given.
        /// </summary>
        private int Pieza(int claveFiscal = 0)
        {
            int tipo = Alta("api/inventario/unidades-medida-tipo/", new JObject { ["nombre"] = "Cuenta" });
            return Alta("api/inventario/unidades-medida/", new JObject { ["nombre"] = "Pieza", ["abreviatura"] = "PZA", ["idUnidadMedidaTipo"] = tipo,
                ["factor"] = 1, ["base"] = true, ["idCategoriaFiscal"] = claveFiscal });
        }

        /// <summary>Campos que pide cada catálogo además de los de "create" (reglas de sus servicios).</summary>
        private JObject Requeridos(string catalogo)
        {
            // One random code per call, used for nested records that need their own code.
            string codigo = Codigo("R");
            switch (catalogo)
            {
                // An article needs a unit and a nested stock article; both use the same new unit
                // so quantities agree.
                case "articulos":
                    // The unit's fiscal category is looked up by code, or created on first use.
                    int pieza = Pieza(Obtener("api/contabilidad/categorias-unidades-medida/", "H87", new JObject { ["nombre"] = "Pieza" }));
                    return new JObject { ["idUnidadMedida"] = pieza, ["articuloStock"] = new JObject { ["code"] = codigo, ["nombre"] = "Artículo " + codigo,
                        ["idUnidadMedida"] = pieza, ["descripcion"] = "", ["gtin"] = "", ["origen"] = "", ["idCompany"] = 1, ["idBranch"] = 1,
                        ["idCategoriaFiscal"] = Obtener("api/contabilidad/categorias-articulos/", "01010101", new JObject { ["nombre"] = "No existe en el catálogo" }) } };
                // A client carries a nested debtor record with its own code, name, company and
                // branch.
                case "clientes":
                    return new JObject { ["deudor"] = new JObject { ["code"] = codigo, ["nombre"] = "Cliente " + codigo, ["idCompany"] = 1, ["idBranch"] = 1 } };
                // Company settings are saved with identity 0 and embed the full kernel company 1
                // read from the API.
                case "empresas":
                    return new JObject { ["identity"] = 0, ["tipoPrecio"] = "L", ["empresaBase"] = Leer("api/kernel/security/empresas/get-detail-id?itemID=1") };
                // Branch settings likewise embed kernel branch 1.
                case "sucursales":
                    return new JObject { ["identity"] = 0, ["sucursalBase"] = Leer("api/kernel/security/sucursales/get-detail-id?itemID=1") };
                // The remaining catalogs need only what "create" and Nuevo already supply.
                default:
                    return new JObject();
            }
        }

        /// <summary>Búsqueda paginada de los renglones cuyo campo es el valor dado (la primera página no alcanza a todos).</summary>
        private static JObject Filtro(string campo, string valor)
        {
            // The shape that the search endpoints expect: a conditions array, here holding a
            // single condition with operator 0.
            return new JObject { ["conditions"] = new JArray(new JObject { ["field"] = campo, ["operator"] = 0, ["value"] = valor }) };
        }

        /// <summary>
        /// Runs the same round trip once for each controller named below.
        /// </summary>
        [Theory]
        [InlineData("articulos")]
        [InlineData("clientes")]
        [InlineData("empresas")]
        [InlineData("est-com")]
        [InlineData("gruposdescuentos")]
        [InlineData("listas-precios")]
        [InlineData("marcas")]
        [InlineData("regiones")]
        [InlineData("servicios")]
        [InlineData("sucursales")]
        [InlineData("terminales")]
        [InlineData("unidades-negocio")]
        [InlineData("vendedores")]
        [InlineData("zonasventa")]
        [InlineData("ventas")]
        [InlineData("devoluciones")]
        public void Ventas_ControladorHaceSuIdaYVuelta(string controlador)
        {
            // For example, "marcas" gives the route "api/ventas/marcas/".
            string ruta = Ventas + controlador + "/";
            // Sales and returns are documents with string identities and delete by documentID, so
            // they take a separate path that ends in the early return.
            if (controlador == "ventas" || controlador == "devoluciones")
            {
                // The document starts from the "create" template and is saved as is, apart from
                // branch, date and remarks.
                var doc = (JObject)Leer(ruta + "create");
                doc.Merge(new JObject { ["idSucursal"] = 1, ["fechaVenta"] = "2026-01-01T00:00:00", ["observaciones"] = "Prueba" });
                string id = (string)Post(ruta + "update", doc)["identity"];
                // Document identities are 18-character strings, unlike the integer identities of
                // catalogs.
                Assert.Equal(18, id.Length);
                Assert.Equal("Prueba", (string)Leer(ruta + "get-detail?documentID=" + id)["observaciones"]);
                // Searches by ID because a plain first page may not contain the new document;
                // Single also rules out duplicates of that identity.
                JArray filas = (JArray)Post(ruta + "search?idSucursal=1", Filtro("ID", id))["rows"];
                // A document that has only been saved, not moved through its workflow, is reported
                // as "Borrador".
                Assert.Equal("Borrador", (string)filas.Single(f => (string)f["id"] == id)["estatus"]);
                Enviar(HttpMethod.Delete, ruta + "delete?documentID=" + id);
                return;
            }
            // Catalog path: required fields, plus a name that every catalog here accepts.
            JObject campos = Requeridos(controlador);
            campos["nombre"] = "Nombre de prueba";
            JObject guardado = (JObject)Post(ruta + "update", Nuevo(ruta, campos));
            // Identity and code come from the saved response, so the lookups below use what the
            // server actually stored.
            int ident = (int)guardado["identity"];
            string codigo = (string)guardado["code"];

            // Checks lookup by identity, by keyword and by filtered search; each one must return
            // the new record.
            Assert.Equal(codigo, (string)Leer(ruta + "get-detail-id?itemID=" + ident)["code"]);
            Assert.Contains((JArray)Leer(ruta + "search-keyword?idBranch=1&keyword=" + codigo), f => (int)f["id"] == ident);
            Assert.Contains((JArray)Post(ruta + "search?idBranch=1", Filtro("Codigo", codigo))["rows"], f => (int)f["id"] == ident);
            // The commercial structure is a tree, so it also answers children and hierarchy
            // queries.
            if (controlador == "est-com")
            {
                // Node 0 is asked for its children, and the new record must be among them.
                Assert.Contains((JArray)Leer(ruta + "children?idNode=0"), n => (int)n["identity"] == ident);
                // The hierarchy load is only required to succeed.
                Leer(ruta + "load-hierarchy?idBranch=1");
            }
            // The status change is posted with no body; the flags travel in the query string.
            Post(ruta + "change-status?itemID=" + ident + "&active=false", null);
            // Reading the record back shows the change was stored, not just accepted.
            Assert.False((bool)Leer(ruta + "get-detail-id?itemID=" + ident)["active"]);
            // Deletes the record so repeated runs don't pile up test data.
            Enviar(HttpMethod.Delete, ruta + "delete?itemID=" + ident);
        }

        /// <summary>
        /// Lo que una venta necesita de las otras partes, dado de alta por la API: divisa MXN de la empresa 1 (Contabilidad),
        /// precio por lista y descuentos antes de impuestos (Ventas), la sucursal 1 en Crédito, IVA 16 % en una zona, una
        /// unidad, un artículo con ese impuesto en la zona, forma de pago y una caja con su corte abierto.
        /// </summary>
        private (int divisa, int iva, int zona, int pieza, int articulo, int formaPago, int caja) Entorno()
        {
            // The currency is looked up by code so every test reuses one MXN record instead of
            // creating duplicates.
            int divisa = Obtener("api/contabilidad/divisas/", "MXN", new JObject { ["nombre"] = "Peso mexicano", ["decimales"] = 2 });
            // The accounting view of company 1 takes the currency, and also gets a taxpayer when
            // its taxpayer code is empty.
            var contable = (JObject)Leer("api/contabilidad/empresas/get-detail-id?itemID=1");
            contable["idDivisa"] = divisa;
            if ((string)contable["contribuyente"]["code"] == string.Empty)
                contable["contribuyente"].Replace(new JObject { ["code"] = "EMP-EPR010101AB1", ["rfc"] = "EPR010101AB1", ["razonSocial"] = "Empresa de Prueba SA de CV", ["idCompany"] = 1 });
            Post("api/contabilidad/empresas/update", contable);
            // Company sales settings: the "create" template plus the required fields, with the
            // discount policy set before saving.
            var empresa = (JObject)Leer(Ventas + "empresas/create");
            empresa.Merge(Requeridos("empresas"));
            empresa["politicaDescuentos"] = "A";
            Post(Ventas + "empresas/update", empresa);
            // The credit settings of branch 1 are created only when the read returns identity 0,
            // meaning no record yet.
            var sucursal = (JObject)Leer("api/credito/sucursales/get-detail-id?itemID=1");
            if ((int)sucursal["identity"] == 0)
            {
                sucursal.Merge(new JObject { ["code"] = "SUC01", ["idCompany"] = 1, ["idBranch"] = 1 });
                Post("api/credito/sucursales/update", sucursal);
            }

            // New tax with factor "T"; the 16% rate itself is set per article and zone below.
            int iva = Alta("api/contabilidad/impuestos/", new JObject { ["nombre"] = "IVA", ["factor"] = "T" });
            int zona = Alta(Ventas + "zonasventa/", new JObject { ["nombre"] = "Zona" });
            // The article's required fields also supply the unit that sale lines must use.
            JObject articulo = Requeridos("articulos");
            int pieza = (int)articulo["idUnidadMedida"];
            // A single ADDED tax row (id 0) ties the new tax to the new zone at 0.16, so price
            // lookups for other zones don't carry this tax.
            articulo["impuestos"] = new JArray(new JObject { ["id"] = 0, ["state"] = "ADDED", ["idImpuesto"] = iva, ["idZonaVenta"] = zona, ["tasaOCuota"] = 0.16m });
            int idArticulo = Alta(Ventas + "articulos/", articulo);
            // The credit payment method must reference an accounting payment method, created
            // inline.
            int formaPago = Alta("api/credito/formaspago/", new JObject { ["nombre"] = "Efectivo",
                ["idFormaPagoBase"] = Alta("api/contabilidad/formas-pago/", new JObject { ["nombre"] = "Efectivo" }) });
            // A new cash box is opened with a GET; cash sales and returns need an open box.
            int caja = Alta("api/credito/cajas/", new JObject { ["nombre"] = "Caja" });
            Leer("api/credito/cajas/abrir?idCaja=" + caja + "&idCajero=2&idTurno=1");
            // Except for the shared currency and company settings, every identity returned is new,
            // so tests don't see each other's articles, zones or boxes.
            return (divisa, iva, zona, pieza, idArticulo, formaPago, caja);
        }

        /// <summary>
        /// Adds a random name and a debtor with the same code to the caller's fields, which may
        /// already carry a taxpayer or an email, and saves the client.
        /// </summary>
        private int Cliente(JObject campos)
        {
            string codigo = Codigo("K");
            campos.Merge(new JObject { ["nombre"] = "Cliente " + codigo, ["deudor"] = new JObject { ["code"] = codigo, ["nombre"] = "Cliente " + codigo,
                ["idCompany"] = 1, ["idBranch"] = 1 } });
            return Alta(Ventas + "clientes/", campos);
        }

        /// <summary>Venta guardada ("save") de una partida del artículo con el precio calculado.</summary>
        private JObject Venta(int cliente, JObject precio, int articulo, int pieza, decimal cantidad, JObject campos)
        {
            // Starts from the sale "create" template.
            var venta = (JObject)Leer(Ventas + "ventas/create");
            // Turns each tax of the price into a sale-line tax, copying base and rate and nesting
            // the tax identity in the form the save expects.
            var impuestos = new JArray(((JArray)precio["impuestos"]).Select(i => new JObject { ["idImpuesto"] = i["idImpuesto"],
                ["impuesto"] = new JObject { ["identity"] = i["idImpuesto"] }, ["base"] = i["base"], ["tasaOCuota"] = i["tasaOCuota"],
                ["tipoFactor"] = "T", ["tipoAplicacion"] = "T" }));
            // The caller's fields are merged before the fixed ones, so they cannot override
            // branch, client, currency or lines.
            venta.Merge(campos);
            // The currency comes from price.divisa.identity, which is why tests that build a price
            // by hand nest the currency that way.
            venta.Merge(new JObject { ["idSucursal"] = 1, ["idCliente"] = cliente, ["idDivisa"] = precio["divisa"]["identity"], ["tipoCambio"] = 1,
                ["details"] = new JArray(new JObject { ["id"] = 0, ["state"] = "ADDED", ["idArticulo"] = articulo, ["cantidad"] = cantidad,
                    ["idUnidadMedida"] = pieza, ["precioUnitario"] = precio["precioBase"], ["descuentos"] = precio["descuentos"], ["impuestos"] = impuestos }) });
            // Returns the saved document, including the totals the server computed.
            return (JObject)Post(Ventas + "ventas/save", venta);
        }

        /// <summary>
        /// Moves a document through its apply step with the given arguments.
        /// </summary>
        private void Aplicar(string documento, string id, JObject argumentos)
        {
            // The step id is found by its "APPLY" tag in the document type's workflow; Single
            // fails if the tag is missing or repeated.
            int paso = (int)((JArray)Leer(Ventas + documento + "/document-type")["workflowSteps"]).Single(s => (string)s["tag"] == "APPLY")["idWorkflowStep"];
            // The arguments go in the request body; an empty object applies with no extra data.
            Post(Ventas + documento + "/next-step?documentID=" + id + "&idWorkflowStep=" + paso, argumentos);
        }

        /// <summary>
        /// El artículo vale 100 en la lista del cliente y su grupo le descuenta 10 % antes del IVA de su zona: 100 − 10 + 14.40
        /// = 104.40 por pieza. Dos piezas de contado: la venta suma 208.80, su cuenta por cobrar se cobra con la forma de
        /// pago del paso y queda en cero con un pago; la estadística del periodo cuenta la venta.
        /// </summary>
        [Fact]
        public void Ventas_VentaConPrecioDeListaDescuentoEImpuestoSeCobraDeContadoYQuedaEnCero()
        {
            var (divisa, iva, zona, pieza, articulo, formaPago, caja) = Entorno();
            // A new price list and discount group, so the price below depends only on this test's
            // data.
            int lista = Alta(Ventas + "listas-precios/", new JObject { ["nombre"] = "Lista" });
            int grupo = Alta(Ventas + "gruposdescuentos/", new JObject { ["nombre"] = "Grupo" });
            // Gives the article a price of 100 in the list's currency; the row's id is the list,
            // marked CHANGED.
            Post(Ventas + "articulos/update-articulo-lista-precios?IdArticulo=" + articulo,
                new JArray(new JObject { ["id"] = lista, ["state"] = "CHANGED", ["precio"] = 100, ["idDivisa"] = divisa }));
            // Sets the group's first discount to 10% for the article.
            Post(Ventas + "articulos/update-articulo-grupo-descuento?IdArticulo=" + articulo,
                new JArray(new JObject { ["id"] = grupo, ["state"] = "CHANGED", ["porcentajeDescuento1"] = 10 }));
            int cliente = Cliente(new JObject());
            // The client joins both the list and the group, which is what makes them apply to its
            // price.
            Post(Ventas + "listas-precios/add-clientes?idListaPrecios=" + lista, new JArray(new JObject { ["id"] = cliente }));
            Post(Ventas + "gruposdescuentos/add-clientes?idGrupoDescuentos=" + grupo, new JArray(new JObject { ["id"] = cliente }));

            // The price is computed for this client, company 1 and the zone whose tax was set on
            // the article.
            var precio = (JObject)Leer(Ventas + "articulos/precio-cliente?idArticulo=" + articulo + "&idCliente=" + cliente + "&idEmpresa=1&idZonaVenta=" + zona);
            Assert.Equal(100m, (decimal)precio["precioBase"]);
            Assert.Equal(10m, (decimal)precio["descuentos"]["descuento1"]);
            // 0.16 × 90 = 14.40, so the tax falls on the discounted amount, not on the list price
            // of 100.
            Assert.Equal(14.4m, (decimal)precio["impuestos"].Single()["importe"]);
            Assert.Equal(104.4m, (decimal)precio["precioNeto"]);

            // Payment terms "E" with the open cash box; the business unit is new and does not
            // touch inventory.
            JObject venta = Venta(cliente, precio, articulo, pieza, 2, new JObject { ["condicionesPago"] = "E", ["idCaja"] = caja,
                ["idUnidadNegocio"] = Alta(Ventas + "unidades-negocio/", new JObject { ["nombre"] = "Mostrador" }) });
            string id = (string)venta["identity"];
            // 2 × 104.40 = 208.80.
            Assert.Equal(208.8m, (decimal)venta["total"]);
            // The discount is stored for the whole sale: 2 × 10 = 20.
            Assert.Equal(20m, (decimal)venta["descuentos"]);

            // The payment breakdown covers the full total with one payment method, so the
            // receivable should end at zero.
            var formas = new JObject { ["IdCaja"] = caja, ["FormaPagoDetail"] = new JArray(new JObject { ["IdFormaPago"] = formaPago, ["Monto"] = 208.8m }) };
            // The breakdown is passed as a JSON string inside the arguments, not as a nested
            // object.
            Aplicar("ventas", id, new JObject { ["formasPago"] = formas.ToString() });
            venta = (JObject)Leer(Ventas + "ventas/get-detail?documentID=" + id);
            JToken cxc = venta["cuentaPorCobrar"];
            // Status value left by the apply step.
            Assert.Equal(2, (int)venta["status"]);
            // The sale and its embedded receivable agree on the receivable identity.
            Assert.Equal((string)venta["idCuentaPorCobrar"], (string)cxc["identity"]);
            Assert.Equal(208.8m, (decimal)cxc["total"]);
            Assert.Equal(0m, (decimal)cxc["saldo"]);
            Assert.Equal(1, (int)cxc["numPagos"]);
            // Payment happens on the apply step, so the payment date is today.
            Assert.Equal(DateTime.Today, ((DateTimeOffset)venta["fechaPago"]).Date);

            // A window from one hour before to one hour after now, in round-trip "o" format; it is
            // escaped because the offset holds "+" and ":".
            string periodo = "&fechaInicial=" + Uri.EscapeDataString(DateTimeOffset.Now.AddHours(-1).ToString("o"))
                + "&fechaFinal=" + Uri.EscapeDataString(DateTimeOffset.Now.AddHours(1).ToString("o"));
            // The article is new, so a single statistics row for it in this window can only come
            // from this sale.
            JToken renglon = ((JArray)Leer(Ventas + "ventas/estadistica-periodo?idSucursal=1" + periodo)).Single(r => (int)r["idArticulo"] == articulo);
            // Quantity 2 and amount 208.80 match the sale, taxes included.
            Assert.Equal(2m, (decimal)renglon["cantidad"]);
            Assert.Equal(208.8m, (decimal)renglon["importe"]);
        }

        /// <summary>
        /// Venta guardada con dos partidas de una pieza a 100 más IVA 16 %; se borra la segunda y se vuelve a guardar: el total
        /// que queda en la venta (el de la búsqueda) es 116, sin el IVA de la partida borrada.
        /// </summary>
        [Fact]
        public void Ventas_PartidaBorradaNoSumaSuImpuestoAlTotalGuardado()
        {
            var (divisa, iva, zona, pieza, articulo, formaPago, caja) = Entorno();
            int cliente = Cliente(new JObject());
            // Builds a fresh line object on each call: one piece at 100 with a 16% tax on a base
            // of 100.
            JObject Partida() => new JObject { ["id"] = 0, ["state"] = "ADDED", ["idArticulo"] = articulo, ["cantidad"] = 1, ["idUnidadMedida"] = pieza,
                ["precioUnitario"] = 100, ["impuestos"] = new JArray(new JObject { ["idImpuesto"] = iva, ["impuesto"] = new JObject { ["identity"] = iva },
                    ["base"] = 100, ["tasaOCuota"] = 0.16m, ["tipoFactor"] = "T", ["tipoAplicacion"] = "T" }) };
            var venta = (JObject)Leer(Ventas + "ventas/create");
            // The same fields Venta would set, but with two separate lines.
            venta.Merge(new JObject { ["idSucursal"] = 1, ["idCliente"] = cliente, ["idDivisa"] = divisa, ["tipoCambio"] = 1, ["condicionesPago"] = "E",
                ["idCaja"] = caja, ["idUnidadNegocio"] = Alta(Ventas + "unidades-negocio/", new JObject { ["nombre"] = "Mostrador" }),
                ["details"] = new JArray(Partida(), Partida()) });
            // The saved document is kept so the second save sends back the server's line
            // identities.
            venta = (JObject)Post(Ventas + "ventas/save", venta);
            // 2 × (100 + 16) = 232.
            Assert.Equal(232m, (decimal)venta["total"]);

            // Marking the second line DELETED on the saved document and saving again removes it.
            venta["details"][1]["state"] = "DELETED";
            venta = (JObject)Post(Ventas + "ventas/save", venta);
            // 232 − 116 = 116: the removed line takes its tax with it.
            Assert.Equal(116m, (decimal)venta["total"]);

            // Searches with no conditions and picks this sale out of the rows, to check the stored
            // total rather than the one the save returned.
            JToken renglon = ((JArray)Post(Ventas + "ventas/search?idSucursal=1", new JObject { ["conditions"] = new JArray() })["rows"])
                .Single(r => (string)r["id"] == (string)venta["identity"]);
            Assert.Equal(116m, (decimal)renglon["total"]);
        }

        /// <summary>
        /// La unidad de negocio afecta el inventario en línea: aplicar la venta de 3 piezas saca 3 del almacén (salida ligada a
        /// la venta). La devolución de 1 pieza la regresa con una entrada y la anota en la partida de la venta; devolver más
        /// de lo vendido se rechaza.
        /// </summary>
        [Fact]
        public void Ventas_VentaSurteDelAlmacenYLaDevolucionRegresaLoDevuelto()
        {
            var (divisa, iva, zona, pieza, articulo, _, _) = Entorno();
            // The stock article behind the sales article; warehouse quantities are kept against
            // it.
            int stock = (int)Leer(Ventas + "articulos/get-detail-id?itemID=" + articulo)["idArticuloStock"];
            // A separate client logs in as admin only to learn the admin user's identity.
            int usuario = (int)JObject.Parse(host.Factory.CreateClient().GetStringAsync("api/kernel/security/usuarios/login?userName=admin&password=admin&workstation=PRUEBAS").Result)["user"]["identity"];
            // A new area and warehouse, with the user granted both entries and exits.
            int area = Alta("api/inventario/areas/", new JObject { ["nombre"] = "Piso" });
            int almacen = Alta("api/inventario/almacenes/", new JObject { ["nombre"] = "Tienda", ["idArea"] = area });
            Post("api/inventario/almacenes/add-members?idAlmacen=" + almacen, new JArray(new JObject { ["ID"] = usuario, ["Entrada"] = true, ["Salida"] = true }));
            // The area's cut is opened so stock can move in and out of the warehouse.
            Leer("api/inventario/areas/abrir-corte?idArea=" + area + "&idTurno=0&idUsuario=" + usuario);
            // The sale exit and return entry concepts are looked up by tag and created only when
            // missing, as automatic concepts with their tag as code.
            foreach (var (tag, tipo) in new[] { ("SALES_SALIDA_VENTA", "S"), ("SALES_ENTRADA_DEVOLUCION", "E") })
                if (!client.GetAsync("api/inventario/conceptos/get-detail-code?idBranch=1&code=" + tag).Result.IsSuccessStatusCode)
                    Post("api/inventario/conceptos/update", Nuevo("api/inventario/conceptos/", new JObject { ["code"] = tag, ["nombre"] = tag, ["tipo"] = tipo, ["tag"] = tag, ["automatico"] = true }));
            // Stocks the warehouse with 10 pieces at cost 50 under a new entry concept.
            var entrada = (JObject)Leer("api/inventario/entradas/create");
            entrada.Merge(new JObject { ["idSucursal"] = 1, ["idAlmacen"] = almacen, ["idConcepto"] = Alta("api/inventario/conceptos/", new JObject { ["nombre"] = "Compra", ["tipo"] = "E" }),
                ["details"] = new JArray(new JObject { ["State"] = "ADDED", ["IdArticuloStock"] = stock, ["Cantidad"] = 10, ["IdUnidadMedida"] = pieza, ["CostoUnitario"] = 50 }) });
            // The entry is saved, then moved through workflow step 1 using the identity from the
            // save.
            Post("api/inventario/entradas/next-step?documentID=" + Post("api/inventario/entradas/update", entrada)["identity"] + "&idWorkflowStep=1", new JObject());
            // Reads the warehouse's available quantity on each call, so each assertion sees the
            // current figure.
            Func<decimal> disponible = () => (decimal)Leer("api/inventario/almacenes/stock?idAlmacen=" + almacen + "&idArticuloStock=" + stock)["disponible"];
            Assert.Equal(10m, disponible());

            // This business unit affects inventory online from the stocked warehouse, which is
            // what ties an exit to the sale.
            int unidad = Alta(Ventas + "unidades-negocio/", new JObject { ["nombre"] = "Tienda", ["afectarInventario"] = true, ["afectarInvLinea"] = true, ["idAlmacen"] = almacen });
            // A hand-built price shaped like the precio-cliente result: base 80, no discounts, 16%
            // tax on 80.
            var precio = new JObject { ["precioBase"] = 80, ["divisa"] = new JObject { ["identity"] = divisa }, ["descuentos"] = new JObject(),
                ["impuestos"] = new JArray(new JObject { ["idImpuesto"] = iva, ["base"] = 80, ["tasaOCuota"] = 0.16m }) };
            // A three-piece sale on terms "C" from this warehouse.
            string venta = (string)Venta(Cliente(new JObject()), precio, articulo, pieza, 3, new JObject { ["condicionesPago"] = "C", ["idUnidadNegocio"] = unidad, ["idAlmacen"] = almacen })["identity"];
            Aplicar("ventas", venta, new JObject());
            JToken vendida = Leer(Ventas + "ventas/get-detail?documentID=" + venta);
            // The sale now points to an 18-character exit document.
            Assert.Equal(18, ((string)vendida["idSalida"]).Length);
            // 3 × 80 × 1.16 = 278.40 stays owed in the receivable.
            Assert.Equal(278.4m, (decimal)Leer("api/credito/cuentas-por-cobrar-tit/get-detail?documentID=" + vendida["idCuentaPorCobrar"])["saldo"]);
            // 10 − 3 = 7.
            Assert.Equal(7m, disponible());

            JToken partida = vendida["details"].Single();
            // Builds a return of the given quantity against the sale, with cantidadRef 3 (the
            // quantity sold) and the sale line's own taxes.
            Func<decimal, JObject> devolucion = cantidad =>
            {
                var dev = (JObject)Leer(Ventas + "devoluciones/create");
                dev.Merge(new JObject { ["idSucursal"] = 1, ["idVenta"] = venta, ["fechaVenta"] = vendida["fechaSys"], ["idCliente"] = vendida["idCliente"],
                    ["idDivisa"] = divisa, ["tipoCambio"] = 1, ["idAlmacen"] = almacen, ["idUnidadNegocio"] = unidad,
                    ["details"] = new JArray(new JObject { ["id"] = 0, ["state"] = "ADDED", ["idArticulo"] = articulo, ["cantidad"] = cantidad, ["cantidadRef"] = 3,
                        ["idUnidadMedida"] = pieza, ["precioUnitario"] = 80, ["impuestos"] = partida["impuestos"] }) });
                return dev;
            };
            // Four pieces against three sold is refused on save with the quoted message.
            Assert.Contains("La cantidad devuelta no debe ser mayor a la vendida", Error(HttpMethod.Post, Ventas + "devoluciones/save", devolucion(4)));
            string id = (string)Post(Ventas + "devoluciones/save", devolucion(1))["identity"];
            // Applying the one-piece return creates an 18-character entry document.
            Aplicar("devoluciones", id, new JObject());
            Assert.Equal(18, ((string)Leer(Ventas + "devoluciones/get-detail?documentID=" + id)["idEntrada"]).Length);
            // 7 + 1 = 8 pieces available again.
            Assert.Equal(8m, disponible());
            // The sale line records the returned quantity.
            Assert.Equal(1m, (decimal)Leer(Ventas + "ventas/get-detail?documentID=" + venta)["details"].Single()["cantidadDevolucion"]);
        }

        /// <summary>
        /// La venta a crédito de una unidad de negocio que no afecta inventario no tiene salida del almacén, así que su
        /// devolución de 1 pieza no genera entrada, pero la anota en la partida de la venta; cancelar la devolución (regresar
        /// su paso) la quita.
        /// </summary>
        [Fact]
        public void Ventas_DevolucionSinSalidaDelAlmacenSeCancelaYLaVentaQuedaSinDevuelto()
        {
            var (divisa, iva, _, pieza, articulo, _, _) = Entorno();
            // This business unit sets no inventory flags, so the sale makes no exit.
            int unidad = Alta(Ventas + "unidades-negocio/", new JObject { ["nombre"] = "Mostrador" });
            var precio = new JObject { ["precioBase"] = 80, ["divisa"] = new JObject { ["identity"] = divisa }, ["descuentos"] = new JObject(),
                ["impuestos"] = new JArray(new JObject { ["idImpuesto"] = iva, ["base"] = 80, ["tasaOCuota"] = 0.16m }) };
            // A two-piece sale on terms "C".
            string venta = (string)Venta(Cliente(new JObject()), precio, articulo, pieza, 2, new JObject { ["condicionesPago"] = "C", ["idUnidadNegocio"] = unidad })["identity"];
            Aplicar("ventas", venta, new JObject());
            JToken vendida = Leer(Ventas + "ventas/get-detail?documentID=" + venta);
            // Reads the sale line's returned quantity fresh on each call.
            Func<decimal> devuelto = () => (decimal)Leer(Ventas + "ventas/get-detail?documentID=" + venta)["details"].Single()["cantidadDevolucion"];

            // A one-piece return against the two sold, with no warehouse because nothing left one.
            var dev = (JObject)Leer(Ventas + "devoluciones/create");
            dev.Merge(new JObject { ["idSucursal"] = 1, ["idVenta"] = venta, ["fechaVenta"] = vendida["fechaSys"], ["idCliente"] = vendida["idCliente"],
                ["idDivisa"] = divisa, ["tipoCambio"] = 1, ["idUnidadNegocio"] = unidad, ["details"] = new JArray(new JObject { ["id"] = 0, ["state"] = "ADDED",
                    ["idArticulo"] = articulo, ["cantidad"] = 1, ["cantidadRef"] = 2, ["idUnidadMedida"] = pieza, ["precioUnitario"] = 80,
                    ["impuestos"] = vendida["details"].Single()["impuestos"] }) });
            string id = (string)Post(Ventas + "devoluciones/save", dev)["identity"];
            Aplicar("devoluciones", id, new JObject());
            // Applying the return leaves its entry blank, since no warehouse movement follows.
            Assert.True(string.IsNullOrWhiteSpace((string)Leer(Ventas + "devoluciones/get-detail?documentID=" + id)["idEntrada"]));
            Assert.Equal(1m, devuelto());

            // Stepping the return back, with an empty body, undoes its effect on the sale line.
            Post(Ventas + "devoluciones/previous-step?documentID=" + id, new JObject());
            // The sale line shows nothing returned again.
            Assert.Equal(0m, devuelto());
        }

        /// <summary>
        /// La venta de una unidad de negocio con serie de comprobantes (CSD de prueba, régimen, RFC y código postal de la
        /// empresa y la sucursal 1) se aplica a crédito y se factura: el comprobante se timbra y su XML se entrega. La
        /// devolución de una de las dos piezas genera la nota de crédito con su comprobante de egreso y la cobra contra la
        /// cuenta por cobrar de la venta (caja predeterminada de la sucursal, tipo de nota del deudor): el saldo baja lo
        /// devuelto.
        /// </summary>
        [Fact]
        public void Ventas_VentaSeFacturaYSuDevolucionGeneraLaNotaDeCredito()
        {
            var (divisa, iva, _, pieza, articulo, _, caja) = Entorno();
            // Sixteen fixed digits plus a random one from 1000 to 9998 (the upper bound is
            // exclusive): a 20-character number that is new on each run.
            string numero = "3000100000040000" + RandomNumberGenerator.GetInt32(1000, 9999);
            using RSA llave = RSA.Create(2048);
            // A self-signed RSA 2048 certificate with SHA-256 and PKCS#1 padding, valid from
            // yesterday for a year.
            var solicitud = new CertificateRequest("CN=EMPRESA DE PRUEBA", llave, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using X509Certificate2 cer = solicitud.Create(solicitud.SubjectName, X509SignatureGenerator.CreateForRSA(llave, RSASignaturePadding.Pkcs1),
                DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1), Encoding.ASCII.GetBytes(numero));
            // The private key is exported as encrypted PKCS#8 (AES-256-CBC, SHA-256, 1000
            // iterations) under the same password that is sent as passwordPK.
            byte[] key = llave.ExportEncryptedPkcs8PrivateKey("12345678a", new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 1000));
            // Wraps file bytes as base64 content with an extension, in the attachment form the
            // certificate record takes.
            Func<byte[], string, JObject> archivo = (contenido, extension) => new JObject { ["_id"] = "", ["owner"] = "accounting-certificados",
                ["contentType"] = "binary", ["extension"] = extension, ["content"] = Convert.ToBase64String(contenido) };
            // The certificate record stores the public certificate and the encrypted key.
            int certificado = Alta("api/contabilidad/cfd-certificados/", new JObject { ["nombre"] = "CSD", ["passwordPK"] = "12345678a",
                ["certificado"] = archivo(cer.RawData, "cer"), ["llavePrivada"] = archivo(key, "key") });
            // The series is posted straight to "update" with its own code, pointing at the new
            // certificate.
            int serie = (int)Post("api/contabilidad/cfdseries/update", new JObject { ["code"] = Codigo("S"), ["idCFDCertificado"] = certificado, ["idCompany"] = 1, ["idBranch"] = 1 })["identity"];
            // Company 1 gets a tax regime and a taxpayer with RFC and legal name; identity and
            // code are kept so the existing taxpayer is updated in place.
            var empresa = (JObject)Leer("api/contabilidad/empresas/get-detail-id?itemID=1");
            empresa["idRegimenFiscal"] = 601;
            empresa["contribuyente"].Replace(new JObject { ["identity"] = empresa["contribuyente"]["identity"], ["code"] = empresa["contribuyente"]["code"],
                ["rfc"] = "EPR010101AB1", ["razonSocial"] = "Empresa de Prueba SA de CV", ["idCompany"] = 1 });
            Post("api/contabilidad/empresas/update", empresa);
            // Kernel branch 1 gets a postal code in its address.
            var sucursal = (JObject)Leer("api/kernel/security/sucursales/get-detail-id?itemID=1");
            sucursal["domicilio"]["codigoPostal"] = "06000";
            Post("api/kernel/security/sucursales/update", sucursal);
            // The accounting settings of branch 1 are saved with identity 0 and the new series as
            // their credit series.
            var contable = (JObject)Leer("api/contabilidad/sucursales/get-detail-id?itemID=1");
            contable.Merge(new JObject { ["identity"] = 0, ["idCompany"] = 1, ["idBranch"] = 1, ["idSerieCredito"] = serie });
            Post("api/contabilidad/sucursales/update", contable);
            // The credit settings of branch 1 get the test's cash box as their default box.
            var credito = (JObject)Leer("api/credito/sucursales/get-detail-id?itemID=1");
            credito["idCajaPredeterminada"] = caja;
            Post("api/credito/sucursales/update", credito);

            // The client gets a new taxpayer record at creation.
            int cliente = Cliente(new JObject { ["idContribuyente"] = Alta("api/contabilidad/contribuyentes/", new JObject { ["rfc"] = "XAXX010101000", ["razonSocial"] = "Público en general" }) });
            // Read back so the debtor can take a note type; the top-level taxpayer is then copied
            // from the debtor before saving.
            var deudor = (JObject)Leer(Ventas + "clientes/get-detail-id?itemID=" + cliente);
            deudor["deudor"]["idNotaTipo"] = Alta("api/credito/notas-tipos/", new JObject { ["nombre"] = "Devolución", ["idCobroTipo"] = 1, ["notaTipoConceptos"] = new JArray() });
            deudor["idContribuyente"] = deudor["deudor"]["idContribuyente"];
            Post(Ventas + "clientes/update", deudor);

            // This business unit issues documents from the new series.
            int unidad = Alta(Ventas + "unidades-negocio/", new JObject { ["nombre"] = "Facturación", ["idCFDSerie"] = serie });
            var precio = new JObject { ["precioBase"] = 80, ["divisa"] = new JObject { ["identity"] = divisa }, ["descuentos"] = new JObject(),
                ["impuestos"] = new JArray(new JObject { ["idImpuesto"] = iva, ["base"] = 80, ["tasaOCuota"] = 0.16m }) };
            // Two pieces at 80 plus 16%, on terms "C".
            string venta = (string)Venta(cliente, precio, articulo, pieza, 2, new JObject { ["condicionesPago"] = "C", ["idUnidadNegocio"] = unidad })["identity"];
            Aplicar("ventas", venta, new JObject());
            // The invoice step is found by its "INVOICE" tag, the same way Aplicar finds "APPLY".
            int facturar = (int)((JArray)Leer(Ventas + "ventas/document-type")["workflowSteps"]).Single(s => (string)s["tag"] == "INVOICE")["idWorkflowStep"];
            Post(Ventas + "ventas/next-step?documentID=" + venta + "&idWorkflowStep=" + facturar, new JObject());
            JToken vendida = Leer(Ventas + "ventas/get-detail?documentID=" + venta);
            // Invoicing stores an 18-character invoice identity on the sale's receivable.
            Assert.Equal(18, ((string)vendida["cuentaPorCobrar"]["idFactura"]).Length);
            // The invoice XML is returned with a file name ending in ".xml".
            Assert.EndsWith(".xml", (string)Leer(Ventas + "ventas/xml-factura?idVenta=" + venta)["fileName"]);

            var dev = (JObject)Leer(Ventas + "devoluciones/create");
            // A one-piece return against the two sold, with the sale line's taxes.
            dev.Merge(new JObject { ["idSucursal"] = 1, ["idVenta"] = venta, ["fechaVenta"] = vendida["fechaSys"], ["idCliente"] = cliente, ["idDivisa"] = divisa,
                ["tipoCambio"] = 1, ["idUnidadNegocio"] = unidad, ["details"] = new JArray(new JObject { ["id"] = 0, ["state"] = "ADDED", ["idArticulo"] = articulo,
                    ["cantidad"] = 1, ["cantidadRef"] = 2, ["idUnidadMedida"] = pieza, ["precioUnitario"] = 80, ["impuestos"] = vendida["details"].Single()["impuestos"] }) });
            string id = (string)Post(Ventas + "devoluciones/save", dev)["identity"];
            Aplicar("devoluciones", id, new JObject());
            // Applying the return creates an 18-character note linked to it.
            Assert.Equal(18, ((string)Leer(Ventas + "devoluciones/get-detail?documentID=" + id)["idNotaCargo"]).Length);
            // 2 × 80 × 1.16 = 185.60 at the sale; the expected balance is 185.60 − 80 = 105.60,
            // lower by the unit price of the returned piece.
            Assert.Equal(185.6m - 80m, (decimal)Leer("api/credito/cuentas-por-cobrar-tit/get-detail?documentID=" + vendida["idCuentaPorCobrar"])["saldo"]);
        }

        /// <summary>
        /// Polls until the condition holds and returns the last value read; the first read happens
        /// before any wait.
        /// </summary>
        private static T Esperar<T>(Func<T> leer, Func<T, bool> listo, string que)
        {
            Stopwatch reloj = Stopwatch.StartNew();
            T valor = leer();
            while (!listo(valor))
            {
                // The deadline is checked before each sleep, so a stuck job fails after about 120
                // s with the given description.
                Assert.True(reloj.Elapsed < TimeSpan.FromSeconds(120), "No pasó en 120 s: " + que);
                // Waits half a second between reads.
                Thread.Sleep(500);
                valor = leer();
            }
            return valor;
        }

        /// <summary>
        /// Un correo se pre-registra una vez; el registro desde el pre-registro crea el usuario del portal, que entra y
        /// encuentra su cliente y su empresa. La invitación a otro cliente se encola (SALES_PORTAL_CONFIRM) y el trabajo
        /// termina; un cliente sin correo no se invita.
        /// </summary>
        [Fact]
        public void Ventas_ClienteSeRegistraEnElPortalYSuInvitacionSeEncola()
        {
            // A unique email, so the pre-registration and the portal login are this test's own.
            string correo = Codigo("p") + "@cliente.mx";
            var pre = new JObject { ["rfc"] = "XAXX010101000", ["nombreComercial"] = "Tienda", ["razonSocial"] = "Tienda SA", ["correo"] = correo, ["password"] = "secreta" };
            Post(Ventas + "clientes/pre-registrar", pre);
            // The same email is refused on a second pre-registration.
            Assert.Contains("ya fué registrado por otro cliente", Error(HttpMethod.Post, Ventas + "clientes/pre-registrar", pre));
            // Finds the pre-registration by its email; Single requires exactly one.
            int idPre = (int)((JArray)Leer(Ventas + "clientes/pre-registros")).Single(p => (string)p["correo"] == correo)["idPreRegistro"];

            int cliente = Cliente(new JObject());
            // Registration creates the portal user for the client and links the pre-registration
            // to it.
            Leer(Ventas + "clientes/registrar-de-preregistro?idCliente=" + cliente + "&password=secreta&idPreRegistro=" + idPre + "&correo=" + correo);
            Assert.Equal(cliente, (int)((JArray)Leer(Ventas + "clientes/pre-registros")).Single(p => (int)p["idPreRegistro"] == idPre)["idCliente"]);
            // Opening the portal session with the new email and password checks that the user can
            // log in; the lookups inside still go through the admin client.
            using (HttpClient portal = host.Entrar(correo, "secreta"))
            {
                // The portal user's identity is read from the client.
                int usuario = (int)Leer(Ventas + "clientes/get-detail-id?itemID=" + cliente)["idUsuario"];
                Assert.Equal(cliente, (int)Leer(Ventas + "clientes/detail-by-user?idUsuario=" + usuario + "&idEmpresa=1")["identity"]);
                // The user has access to exactly one company, company 1.
                Assert.Equal(1, (int)((JArray)Leer(Ventas + "clientes/empresas?idUsuario=" + usuario)).Single()["id"]);
            }

            // A client with no email is refused an invitation with the quoted message.
            Assert.Contains("no tiene asignado un correo electrónico", Error(HttpMethod.Get, Ventas + "clientes/enviar-registro?idCliente=" + Cliente(new JObject()), null));
            int invitado = Cliente(new JObject { ["correo"] = correo });
            // Captured before the invitation so the job's timestamp falls in the window.
            DateTimeOffset ahora = DateTimeOffset.Now;
            Leer(Ventas + "clientes/enviar-registro?idCliente=" + invitado);
            // Jobs of the portal confirmation source from one minute before to ten minutes after
            // the invitation.
            string lista = "api/kernel/queue/job-sources/job-list-tag?sourceTag=SALES_PORTAL_CONFIRM&fechaInicial=" + Uri.EscapeDataString(ahora.AddMinutes(-1).ToString("o"))
                + "&fechaFinal=" + Uri.EscapeDataString(ahora.AddMinutes(10).ToString("o"));
            // Picks the job whose reference ends in "-" plus the client's identity, and waits
            // until it exists and has either completed or recorded errors.
            JToken trabajo = Esperar(() => ((JArray)Leer(lista)).FirstOrDefault(t => ((string)t["referencia"]).EndsWith("-" + invitado)),
                t => t != null && ((bool)t["completado"] || (int)t["cantidadErrores"] > 0), "invitación al portal");
            // Errors end the wait too, so this assertion fails with the whole job in the message.
            Assert.True((bool)trabajo["completado"], trabajo.ToString());
        }

        /// <summary>
        /// El usuario entra en la terminal de la sucursal cuya caja opera como cajero, con el corte abierto de la caja; la
        /// unidad de negocio aparece entre las suyas mientras tiene acceso.
        /// </summary>
        [Fact]
        public void Ventas_TerminalesYUnidadesDeNegocioDelUsuario()
        {
            // The session id the client sends in its "Miratix-sessionID" header; the terminal
            // calls below are made in process with it instead of through HTTP.
            Guid sesion = Guid.Parse(client.DefaultRequestHeaders.GetValues("Miratix-sessionID").Single());
            int usuario = (int)JObject.Parse(host.Factory.CreateClient().GetStringAsync("api/kernel/security/usuarios/login?userName=admin&password=admin&workstation=PRUEBAS").Result)["user"]["identity"];
            int caja = Alta("api/credito/cajas/", new JObject { ["nombre"] = "Caja" });
            // The admin user becomes a cashier so the terminal's box can be opened for them.
            Alta("api/credito/cajeros/", new JObject { ["idUsuario"] = usuario });
            Leer("api/credito/cajas/abrir?idCaja=" + caja + "&idCajero=2&idTurno=1");
            int terminal = Alta(Ventas + "terminales/", new JObject { ["nombre"] = "Caja 1", ["pc"] = "PC1", ["idCaja"] = caja });
            // LogIn for branch 1 returns a table of terminals; Select keeps the row of the new
            // one.
            DataRow fila = new TerminalFacade().LogIn(sesion, 1).Select("ID = " + terminal).Single();
            // The terminal row carries the box's current cut, the one opened above.
            Assert.Equal((string)Leer("api/credito/cajas/get-detail-id?itemID=" + caja)["idCorteActual"], fila["IdCorteActual"].ToString());
            // Logging in by terminal identity returns the box the terminal was given.
            Assert.Equal(caja, (int)new TerminalFacade().LogInID(sesion, terminal).Rows[0]["IdCaja"]);

            int unidad = Alta(Ventas + "unidades-negocio/", new JObject { ["nombre"] = "Mostrador" });
            // The business units the admin user may use in branch 1.
            string mias = Ventas + "unidades-negocio/user-access?idSucursal=1&idUsuario=" + usuario;
            // Adds two members, the admin user and user 1, so the member list has two entries.
            Post(Ventas + "unidades-negocio/add-members?idUnidadNegocio=" + unidad, new JArray(new JObject { ["id"] = usuario }, new JObject { ["id"] = 1 }));
            Assert.Equal(2, ((JArray)Leer(Ventas + "unidades-negocio/members?idUnidadNegocio=" + unidad)).Count);
            Assert.Contains((JArray)Leer(mias), u => (int)u["id"] == unidad);
            // Once the user is removed, the unit disappears from their access list.
            Enviar(HttpMethod.Delete, Ventas + "unidades-negocio/remove-member?idUnidadNegocio=" + unidad + "&idUser=" + usuario);
            Assert.DoesNotContain((JArray)Leer(mias), u => (int)u["id"] == unidad);
        }

        /// <summary>
        /// Saving the same region object twice reuses its code, so the second save hits the
        /// duplicate-code rule; a client that has only the required debtor fields and no name of
        /// its own is refused.
        /// </summary>
        [Fact]
        public void Ventas_CodigoRepetidoYClienteSinNombreSeRechazan()
        {
            JObject region = Nuevo(Ventas + "regiones/", new JObject { ["nombre"] = "Norte" });
            Post(Ventas + "regiones/update", region);
            Assert.Contains("Ya existe un elemento con el mismo código.", Error(HttpMethod.Post, Ventas + "regiones/update", region));
            // Nuevo adds no top-level name, and Requeridos names only the debtor, so the client's
            // own name is empty.
            JObject cliente = Nuevo(Ventas + "clientes/", Requeridos("clientes"));
            Assert.Contains("El nombre del cliente no puede estar vacío.", Error(HttpMethod.Post, Ventas + "clientes/update", cliente));
        }
    }
}
