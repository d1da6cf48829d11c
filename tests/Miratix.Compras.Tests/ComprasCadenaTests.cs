/*
 * Drives the purchasing chain through HTTP calls made with the ComprasBase helper `b`, and checks
 * what each step leaves in orders, budgets, receipts, supplier invoices and warehouse entries.
 * `Leer` fetches any document by documentID. `Presupuesto` reduces a budget to three amounts.
 * `Requisicion` creates a requisition and advances it. `Recibir` turns an order's lines into a
 * receipt and either saves it or expects the save to fail. Every test creates its own budget,
 * order and invoices, and finds its rows by the identities it got back.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.Compras.Tests
{
    /// <summary>
    /// La cadena de compras de punta a punta por la API: requisiciones aplicadas → orden generada desde ellas (aparta el
    /// presupuesto y marca las requisiciones) → comprobante del proveedor → recepción con el comprobante (entrada al almacén,
    /// saldos de la orden, presupuesto utilizado). El paso siguiente de la recepción (CXP) es de Tesorería.
    /// </summary>
    [Collection("Host")]
    public class ComprasCadenaTests
    {
        /// <summary>
        /// Both prefixes end in a slash so actions are appended directly, as in Ordenes +
        /// "get-detail?documentID=".
        /// </summary>
        private const string Ordenes = "api/compras/ordenes/", Recepciones = "api/compras/recepciones/";
        /// <summary>
        /// Set once in the constructor from ComprasBase.De. Every request and every catalog id used
        /// in these tests goes through it.
        /// </summary>
        private readonly ComprasBase b;

        public ComprasCadenaTests(MiratixHost host)
        {
            b = ComprasBase.De(host);
        }

        /// <summary>
        /// `ruta` must end with a slash. The result is cast to JObject, so it only suits routes
        /// whose get-detail returns an object.
        /// </summary>
        private JObject Leer(string ruta, string id)
        {
            return (JObject)b.Enviar(HttpMethod.Get, ruta + "get-detail?documentID=" + id, null);
        }

        /// <summary>
        /// The array order is fixed: reserved, used, available. With a budget of 1000 and an order
        /// of 350, it reads {350, 0, 650}.
        /// </summary>
        private decimal[] Presupuesto(string id)
        {
            JObject p = Leer("api/compras/presupuestos/", id);
            return new[] { (decimal)p["montoApartado"], (decimal)p["montoUtilizado"], (decimal)p["montoDisponible"] };
        }

        private string Requisicion(string presupuesto, JObject articuloOServicio)
        {
            // Merge writes into the caller's JObject, so the object passed in is changed and ends
            // up carrying the organisation and budget ids.
            articuloOServicio.Merge(new JObject
            {
                ["idCentral"] = b.Central, ["idDepartamento"] = b.Departamento, ["idCentroRecepcion"] = b.CentroRecepcion,
                ["idCentroCosto"] = b.CentroCosto, ["idPresupuesto"] = presupuesto, ["idCategoriaPresupuestal"] = b.Categoria
            });
            string id = (string)b.Documento("api/compras/requisiciones/", articuloOServicio)["identity"];
            // Advanced one step right after b.Documento saves it. The identity returned is the key
            // that later pending-list filters and lookups use.
            b.Avanzar("api/compras/requisiciones/", id, 1);
            return id;
        }

        private JObject Recibir(JObject orden, decimal articulos, string comprobante, bool falla = false)
        {
            // Starts from the server's create template so fields not set below keep the values the
            // service gives them.
            var recepcion = (JObject)b.Enviar(HttpMethod.Get, Recepciones + "create", null);
            // Each order line becomes a receipt line pointing back to it through idOrdenDetRef.
            // Lines with idArticulo > 0 take the `articulos` quantity; the rest take their whole
            // remaining saldo. With a service saldo of 2 and articulos = 4, the receipt asks for 2
            // of the service and 4 of the article.
            recepcion.Merge(new JObject
            {
                ["idSucursal"] = 1, ["idCentralCompras"] = b.Central, ["idCentroRecepcion"] = b.CentroRecepcion, ["idProveedor"] = b.Proveedor,
                ["idOrdenTit"] = orden["identity"], ["fechaOrden"] = orden["fechaSys"], ["idDivisa"] = b.Divisa, ["tipoCambio"] = 1, ["idComprobante"] = comprobante,
                ["details"] = new JArray(orden["details"].Select(d => new JObject
                {
                    ["ID"] = 0, ["idOrdenDetRef"] = d["id"], ["idArticulo"] = d["idArticulo"], ["idServicio"] = d["idServicio"],
                    ["cantidad"] = (int)d["idArticulo"] > 0 ? articulos : (decimal)d["saldo"], ["idUnidadMedida"] = d["idUnidadMedida"],
                    ["costoUnitario"] = d["costoUnitario"], ["idDepartamento"] = d["idDepartamento"], ["State"] = "ADDED"
                }))
            });
            // b.Error returns the failure text. It is wrapped as {"error": ...} so callers read it
            // with ["error"] just like a saved receipt's fields.
            if (falla)
                return new JObject { ["error"] = b.Error(HttpMethod.Post, Recepciones + "save", recepcion) };
            return (JObject)b.Enviar(HttpMethod.Post, Recepciones + "save", recepcion);
        }

        /// <summary>
        /// Recepción sin orden con dos renglones, un artículo y un servicio, cada uno con su comprobante del proveedor tal
        /// como lo da comprobantes/list-proveedor: guarda los dos y genera la orden y la recepción de cada uno.
        /// </summary>
        [Fact]
        public void RecepcionSinOrden_GuardaSusRenglonesYGeneraOrdenYRecepcion()
        {
            // Two invoices for b.Rfc, of 20 and 300. Their order in `ids` decides which detail
            // each one goes to.
            string[] ids = { (string)b.Comprobante(b.Rfc, 20)["identity"], (string)b.Comprobante(b.Rfc, 300)["identity"] };
            // Filtered to this test's two invoices and sorted by their position in `ids`, so
            // comprobantes[0] pairs with ids[0] whatever order the list comes back in.
            JToken[] comprobantes = b.Enviar(HttpMethod.Get, "api/compras/comprobantes/list-proveedor?idEmpresa=1&idProveedor=" + b.Proveedor +
                "&fechaInicial=" + DateTime.Today.ToString("yyyy-MM-dd") + "&fechaFinal=" + DateTime.Today.ToString("yyyy-MM-dd"), null)
                .Where(c => ids.Contains((string)c["id"])).OrderBy(c => Array.IndexOf(ids, (string)c["id"])).ToArray();
            var partida = new JObject
            {
                ["idDepartamento"] = b.Departamento, ["idCentroCosto"] = b.CentroCosto, ["idCategoriaPresupuestal"] = b.Categoria,
                ["fechaRequisicion"] = DateTime.Today, ["State"] = "ADDED"
            };
            // Cloned twice so the article and service merges do not write into one shared object.
            JObject articulo = (JObject)partida.DeepClone(), servicio = (JObject)partida.DeepClone();
            // 2 × 10 = 20, matching the first invoice.
            articulo.Merge(new JObject { ["idArticulo"] = b.Articulo, ["idUnidadMedida"] = b.Pieza, ["cantidad"] = 2, ["costoUnitario"] = 10, ["fechaCaducidad"] = DateTime.Today });
            // 2 × 150 = 300, matching the second invoice.
            servicio.Merge(new JObject { ["idServicio"] = b.Servicio, ["cantidad"] = 2, ["costoUnitario"] = 150 });
            JObject recepcion = b.Nuevo("api/compras/recepciones-sin-o-c/", new JObject
            {
                ["idCentralCompras"] = b.Central, ["idCentroRecepcion"] = b.CentroRecepcion, ["idDepartamento"] = b.Departamento,
                ["idDivisa"] = b.Divisa, ["tipoCambio"] = 1,
                ["details"] = new JArray(
                    new JObject { ["ID"] = 0, ["State"] = "ADDED", ["idComprobante"] = ids[0], ["comprobante"] = comprobantes[0], ["articulos"] = new JArray(articulo) },
                    new JObject { ["ID"] = 0, ["State"] = "ADDED", ["idComprobante"] = ids[1], ["comprobante"] = comprobantes[1], ["servicios"] = new JArray(servicio) })
            });
            JObject guardada = (JObject)b.Enviar(HttpMethod.Post, "api/compras/recepciones-sin-o-c/save", recepcion);
            // 320 = 20 from the article detail + 300 from the service detail.
            Assert.Equal(320m, (decimal)guardada["total"]);

            JObject leida = Leer("api/compras/recepciones-sin-o-c/", (string)guardada["identity"]);
            Assert.Equal(ids, leida["details"].Select(d => (string)d["idComprobante"]));
            // Each detail gets its own order, whose subtotal equals its invoice: 20 and 300.
            Assert.Equal(new[] { 20m, 300m }, leida["details"].Select(d => (decimal)Leer(Ordenes, (string)d["idOrdenTit"])["subtotal"]));
            // Each detail also gets its own receipt, holding its single line.
            Assert.Equal(new[] { 1, 1 }, leida["details"].Select(d => Leer(Recepciones, (string)d["idRecepcion"])["details"].Count()));
        }

        /// <summary>
        /// Dos renglones del mismo artículo y unidad (2 a 10 y 2 a 20) entran al almacén en un solo renglón de 4 piezas con
        /// el costo unitario promedio ponderado, 15, no con la suma de los costos.
        /// </summary>
        [Fact]
        public void Recepcion_RenglonesDelMismoArticuloEntranConElCostoPromedio()
        {
            // Two lines for the same article and unit: 2 at 10 and 2 at 20, which is 60 in all.
            JObject orden = b.Documento(Ordenes, new JObject
            {
                ["idProveedor"] = b.Proveedor, ["idDepartamento"] = b.Departamento, ["idCentroRecepcion"] = b.CentroRecepcion, ["idCentralCompras"] = b.Central,
                ["idDivisa"] = b.Divisa, ["tipoCambio"] = 1
            },
                new JObject { ["ID"] = 0, ["IdArticulo"] = b.Articulo, ["IdUnidadMedida"] = b.Pieza, ["Cantidad"] = 2, ["CostoUnitario"] = 10, ["IdDepartamento"] = b.Departamento },
                new JObject { ["ID"] = 0, ["IdArticulo"] = b.Articulo, ["IdUnidadMedida"] = b.Pieza, ["Cantidad"] = 2, ["CostoUnitario"] = 20, ["IdDepartamento"] = b.Departamento });
            b.Avanzar(Ordenes, (string)orden["identity"], 1);

            // The order is read again after advancing so its lines carry id and saldo. Passing 2
            // receives each line in full, and the invoice of 60 matches 2 × 10 + 2 × 20.
            JObject recepcion = Recibir(Leer(Ordenes, (string)orden["identity"]), 2, (string)b.Comprobante(b.Rfc, 60)["identity"]);
            // Single requires the two lines to arrive as one entry line.
            JToken entrada = Leer("api/inventario/entradas/", (string)recepcion["idEntrada"])["details"].Single();
            Assert.Equal(4m, (decimal)entrada["cantidad"]);
            // 15 = (2 × 10 + 2 × 20) / 4 = 60 / 4.
            Assert.Equal(15m, (decimal)entrada["costoUnitario"]);
        }

        [Fact]
        public void RequisicionOrdenRecepcionYComprobante()
        {
            // A budget of 1000, which both requisitions charge against.
            string presupuesto = b.Presupuesto(1000);
            // No cost is sent for either line; the costs asserted below come from the pending
            // list.
            string reqServicio = Requisicion(presupuesto, new JObject { ["idServicio"] = b.Servicio, ["cantidad"] = 2 });
            string reqArticulo = Requisicion(presupuesto, new JObject { ["idArticulo"] = b.Articulo, ["idUnidadMedida"] = b.Pieza, ["cantidad"] = 5 });

            // Pendientes de ordenar, con el proveedor predeterminado de la zona de la central y su costo
            JArray pendientes = (JArray)b.Enviar(HttpMethod.Get, Ordenes + "requisiciones-pendientes?IdCentral=" + b.Central
                + "&FechaIni=" + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") + "&FechaFin=" + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), null);
            // The pending list can hold other tests' requisitions, so only the two created here
            // are kept.
            JToken[] nuestras = pendientes.Where(p => (string)p["idRequisicion"] == reqServicio || (string)p["idRequisicion"] == reqArticulo).ToArray();
            // Sorted by requisition id, the assertion expects the service cost 150 before the
            // article cost 10.
            Assert.Equal(new[] { 150m, 10m }, nuestras.OrderBy(p => (string)p["idRequisicion"]).Select(p => (decimal)p["costoUnitario"]));
            Assert.All(nuestras, p => Assert.Equal(b.Proveedor, (int)p["idProveedor"]));

            // The filtered pending rows are posted back as they were read.
            b.Enviar(HttpMethod.Post, Ordenes + "generar-desde-requisiciones?IdCentral=" + b.Central + "&IdDepartamento=" + b.Departamento
                + "&IdSucursal=1&IdEmpresa=1", new JArray(nuestras));
            string idOrden = (string)Leer("api/compras/requisiciones/", reqServicio)["idOrden"];
            // Both requisitions must point to the same order.
            Assert.Equal(idOrden, (string)Leer("api/compras/requisiciones/", reqArticulo)["idOrden"]);
            JObject orden = Leer(Ordenes, idOrden);
            Assert.Equal("APPLY", (string)orden["currentStep"]["tag"]);
            // 350 = 2 × 150 for the service + 5 × 10 for the article.
            Assert.Equal(350m, (decimal)orden["subtotal"]);
            // Of 1000: 350 reserved, 0 used, 650 available.
            Assert.Equal(new[] { 350m, 0m, 650m }, Presupuesto(presupuesto));

            // 340 = 2 × 150 + 4 × 10, the full service plus 4 of the 5 articles, matching
            // Recibir(orden, 4, ...) below.
            JObject comprobante = b.Comprobante(b.Rfc, 340);
            JObject recepcion = Recibir(orden, 4, (string)comprobante["identity"]);
            Assert.Equal("APPLY", (string)recepcion["currentStep"]["tag"]);
            // The receipt takes the invoice's uuid from comprobanteBase.timbreFiscal.
            Assert.Equal(comprobante["comprobanteBase"]["timbreFiscal"]["uuid"], recepcion["uuid"]);
            Assert.NotEqual("", (string)recepcion["idEntrada"]);
            // Sorted by idArticulo, so the service line comes first. Its saldo is 0, and the
            // article's is 5 − 4 = 1.
            Assert.Equal(new[] { 0m, 1m }, Leer(Ordenes, idOrden)["details"].OrderBy(d => (int)d["idArticulo"]).Select(d => (decimal)d["saldo"]));
            // Reserved drops to 350 − 340 = 10 and used rises to 340, while available stays at
            // 650.
            Assert.Equal(new[] { 10m, 340m, 650m }, Presupuesto(presupuesto));
            Assert.Equal(recepcion["identity"], Leer("api/compras/comprobantes/", (string)comprobante["identity"])["idRecepcionTit"]);
            // The stock lookup needs the article's idArticuloStock, which only the article detail
            // gives.
            JToken stock = b.Enviar(HttpMethod.Get, "api/inventario/almacenes/stock?idAlmacen=" + b.Almacen + "&idArticuloStock="
                + (int)b.Enviar(HttpMethod.Get, "api/compras/articulos/get-detail-id?itemID=" + b.Articulo, null)["idArticuloStock"], null);
            // Only a lower bound, because the other tests in this class also receive b.Articulo.
            Assert.True((decimal)stock["disponible"] >= 4);

            // Más de lo que falta por recibir, y el mismo comprobante en otra recepción
            Assert.Contains("mayor al saldo de la orden", (string)Recibir(Leer(Ordenes, idOrden), 3, "", true)["error"]);
            // The call before this one asks for 3 pieces against a saldo of 1, with no invoice.
            // This one asks for 1, within the saldo, so only reusing the invoice can fail it.
            Assert.Contains("ya se ha asociado al documento[" + recepcion["identity"] + "]",
                (string)Recibir(Leer(Ordenes, idOrden), 1, (string)comprobante["identity"], true)["error"]);

            // Cancelar la recepción repone los saldos y el presupuesto y libera el comprobante
            b.Enviar(HttpMethod.Post, Recepciones + "previous-step?documentID=" + recepcion["identity"], new JObject());
            // Stepping the receipt back restores the saldos to the full 2 and 5.
            Assert.Equal(new[] { 2m, 5m }, Leer(Ordenes, idOrden)["details"].OrderBy(d => (int)d["idArticulo"]).Select(d => (decimal)d["saldo"]));
            Assert.Equal(new[] { 350m, 0m, 650m }, Presupuesto(presupuesto));
            Assert.Equal("", (string)Leer("api/compras/comprobantes/", (string)comprobante["identity"])["idRecepcionTit"]);
        }
    }
}
