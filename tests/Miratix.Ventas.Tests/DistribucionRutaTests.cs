/*
 * Integration tests that drive the distribution module end to end through its HTTP endpoints on a
 * shared host, with direct SQL to seed rows the API does not expose and to check persisted
 * results. Each test sets up its data through d (catalog ids, routes, warehouses, document
 * helpers), calls the endpoints in the order a real day would, and asserts stock figures, document
 * fields and database rows. Work that runs on the server's job queue is awaited by polling with
 * Esperar, through Trabajo or a job list. Membership in the "Host" xUnit collection keeps these
 * tests from running in parallel with other tests in that collection.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Miratix.Business.Distribucion;
using Miratix.Data;
using Miratix.Kernel.Geolocation;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.Ventas.Tests
{
    /// <summary>
    /// Una ruta de Distribución de punta a punta por las rutas del programa: pedidos apartados y cargados (traspaso del almacén de
    /// carga al de la ruta), cobranza de reparto que los vuelve ventas, conteo del regreso con su cierre del día y cancelación de
    /// facturas rechazadas; vales y sus pagos; lotes de impresión de CFDI; y los catálogos del dispositivo de preventa.
    /// </summary>
    [Collection("Host")]
    public class DistribucionRutaTests
    {
        /// <summary>
        /// Route prefixes end in a slash so that action names such as "update",
        /// "delete?documentID=" or "get-pendientes?..." can be appended directly.
        /// </summary>
        private const string Pedidos = "api/distribucion/pedidos/", Vales = "api/distribucion/vales/", Pagos = "api/distribucion/vales-pagos/";
        private readonly DistribucionBase d;
        /// <summary>
        /// Captured once per test instance in yyyy-MM-dd form and reused in every date query
        /// string, so the whole test filters on the same day.
        /// </summary>
        private readonly string hoy = DateTime.Today.ToString("yyyy-MM-dd");

        public DistribucionRutaTests(MiratixHost host)
        {
            // d supplies the catalog ids (cliente, producto, almacenes, rutas) and the HTTP and
            // SQL helpers that every test uses.
            d = DistribucionBase.De(host);
        }

        /// <summary>
        /// Builds and saves an order with one line at unit price 15; CantidadREC is the returned
        /// quantity, so Pedido(ruta, 10, 8) stores 10 presold, 8 sold and 2 returned.
        /// </summary>
        private JObject Pedido(int rutaReparto, decimal preventa, decimal vendido)
        {
            return d.Documento(Pedidos, new JObject
            {
                ["idCliente"] = d.Cliente, ["idRutaPreventa"] = d.RutaPreventa, ["idRutaReparto"] = rutaReparto, ["idFormaVenta"] = d.FormaVenta,
                ["idTipoPago"] = d.TipoPago, ["fechaEntrega"] = DateTimeOffset.Now
            }, new JObject
            {
                ["IdProducto"] = d.Producto, ["IdUnidadMedida"] = d.Pieza, ["CantidadPTA"] = preventa, ["CantidadVTA"] = vendido,
                ["CantidadREC"] = preventa - vendido, ["PrecioUnitario"] = 15
            });
        }

        /// <summary>
        /// Polls until listo accepts the value read; the first read happens before any wait, so a
        /// value that is already ready returns with no sleep.
        /// </summary>
        private static T Esperar<T>(Func<T> leer, Func<T, bool> listo, string que)
        {
            Stopwatch reloj = Stopwatch.StartNew();
            T valor = leer();
            while (!listo(valor))
            {
                // The elapsed time is checked before each sleep, so the test fails with the
                // message "No pasó: " plus que after roughly 60 to 60.5 seconds of retries.
                Assert.True(reloj.Elapsed < TimeSpan.FromSeconds(60), "No pasó: " + que);
                Thread.Sleep(500);
                valor = leer();
            }
            return valor;
        }

        private JToken Trabajo(string etiqueta, string referencia)
        {
            // Lists today's queue jobs for the tag and returns the last one whose referencia
            // matches, or null when none matches yet, which the listo callbacks passed to Esperar
            // must allow for.
            return ((JArray)d.Enviar(HttpMethod.Get, "api/kernel/queue/job-sources/job-list-tag?sourceTag=" + etiqueta + "&fechaInicial=" + hoy +
                "T00:00:00&fechaFinal=" + hoy + "T23:59:59", null)).LastOrDefault(j => (string)j["referencia"] == referencia);
        }

        [Fact]
        public void Ruta_CargaCobranzaConteoYCancelacionDeRechazados()
        {
            // carga and llenos are stock baselines read before anything moves, so later assertions
            // compare differences rather than absolute amounts.
            JObject ruta = d.RutaReparto();
            int idRuta = DistribucionBase.Id(ruta), almacenRuta = (int)ruta["idAlmacen"];
            decimal carga = d.Stock(d.Carga)[0], llenos = d.Stock(d.Llenos)[0];
            // The first order sells 8 of 10 (2 return); the second sells 0 of 3, so the whole
            // order comes back as rejected.
            string vendido = (string)Pedido(idRuta, 10, 8)["identity"], rechazado = (string)Pedido(idRuta, 3, 0)["identity"];

            // Apartar reserva la carga; aplicar la carga la traspasa al almacén de la ruta
            d.Avanzar(Pedidos, vendido, 1);
            d.Avanzar(Pedidos, rechazado, 1);
            // Reserving both orders leaves the first stock figure unchanged and puts 10 + 3 = 13
            // in the second figure.
            Assert.Equal(new[] { carga, 13m }, d.Stock(d.Carga));
            JArray documentos = (JArray)d.Enviar(HttpMethod.Get, "api/distribution/cargas-fisicas/get-carga-fisica-doctos?idRutaReparto=" + idRuta +
                "&fechaIni=" + hoy + "&fechaFin=" + hoy + "&porCargar=true", null);
            // Ordering by idDocumento expects the first order created (10) to sort before the
            // second (3).
            Assert.Equal(new[] { 10m, 3m }, documentos.OrderBy(x => (string)x["idDocumento"]).Select(x => (decimal)x["documentsDet"][0]["cantidad"]));
            foreach (string pedido in new[] { vendido, rechazado })
                d.Enviar(HttpMethod.Post, "api/distribution/cargas-fisicas/aplicar-carga-documento?idDocumento=" + pedido + "&origen=P", null);
            // After both loads the carga warehouse drops by 13 and the reserved 13 returns to 0,
            // while the route warehouse gains the same 13.
            Assert.Equal(new[] { carga - 13, 0m }, d.Stock(d.Carga));
            Assert.Equal(new[] { 13m, 0m }, d.Stock(almacenRuta));
            // A loaded order is no longer a draft, so the delete request must fail with this
            // message.
            Assert.Contains("Sólo se puede eliminar un documento en borrador.", d.Error(HttpMethod.Delete, Pedidos + "delete?documentID=" + vendido, null));

            // La cobranza de la ruta vuelve venta cada pedido cobrado: lo vendido sale del almacén de la ruta; si la venta (120) supera
            // lo que la cobranza toma del pedido (100), el faltante queda en una cuenta por cobrar al deudor del empleado con el
            // concepto DIST_DESFALCO
            var cobranza = (JObject)d.Enviar(HttpMethod.Get, "api/distribucion/cobranzas/get-cobranza-docto?idRutaReparto=" + idRuta + "&fecha=" + hoy, null);
            // 8 sold units at 15 give the 120 the collection reports.
            Assert.Equal(120m, (decimal)cobranza["Importe"]);
            string empleado = DistribucionBase.Codigo();
            // The new employee takes the debtor of the ClienteVentas customer, so the shortfall
            // receivable created below has a debtor to charge.
            DistribucionBase.Sql("INSERT INTO RH.Empleados (Codigo, IdSucursal, IdDeudor) SELECT @e, 1, x.IdDeudor FROM Sales.Clientes x " +
                "WHERE x.IdCliente = @c", ("@e", empleado), ("@c", d.ClienteVentas));
            cobranza["idSucursal"] = 1;
            cobranza["idEmpleado"] = (int)DistribucionBase.Escalar("SELECT x.IdEmpleado FROM RH.Empleados x WHERE x.Codigo = @e", ("@e", empleado));
            // The JSONPath filter finds the collection line for the sold order; Single fails if it
            // matches none or several, and setting 100 leaves 120 - 100 = 20 uncollected.
            cobranza.SelectTokens("details[*].documentsDet[?(@.idDocumento == '" + vendido + "')]").Single()["importe"] = 100;
            string idCobranza = (string)d.Enviar(HttpMethod.Post, "api/distribucion/cobranzas/enqueue-cobranza", cobranza)["identity"];
            string venta = (string)d.Leer(Pedidos, vendido)["details"][0]["idVenta"];
            Assert.Equal(120m, (decimal)d.Leer("api/ventas/ventas/", venta)["total"]);
            // The sale takes the 8 sold units out of the route warehouse: 13 - 8 = 5.
            Assert.Equal(new[] { 5m, 0m }, d.Stock(almacenRuta));
            // The receivable line is located by its amount of 20, the difference between the 120
            // sale and the 100 collected.
            Assert.Equal("DIST_DESFALCO", DistribucionBase.Escalar("SELECT x.CodigoConcepto FROM Credit.CuentasPorCobrarDet x JOIN " +
                "Credit.CuentasPorCobrarTit t ON t.IdCuentaPorCobrarTit = x.IdCuentaPorCobrarTit WHERE t.IdDocumentoRef = @c AND x.PrecioUnitario = 20",
                ("@c", idCobranza)));

            // El conteo del regreso: de lo que volvió (2 + 3) se cuentan 4, que pasan al almacén de llenos; el faltante se vende
            JArray conteoDocs = (JArray)d.Enviar(HttpMethod.Get, "api/distribucion/conteos/load-documentos-conteo?idRutaReparto=" + idRuta + "&fecha=" + hoy + "&idEmpresa=1", null);
            JArray partidas = (JArray)d.Enviar(HttpMethod.Post, "api/distribucion/conteos/to-conteo-detail", conteoDocs);
            JObject partida = (JObject)partidas.Single();
            // 5 returned units are 2 from the partly sold order plus 3 from the rejected one;
            // cantidadVta sums the 8 sold.
            Assert.Equal(5m, (decimal)partida["cantidad"]);
            Assert.Equal(8m, (decimal)partida["cantidadVta"]);
            // 4 counted plus 1 missing account for the 5 returned; ID 0 with State ADDED marks the
            // line as new for the save.
            partida.Merge(new JObject { ["conteo"] = 4, ["faltante"] = 1, ["ID"] = 0, ["State"] = "ADDED" });
            // The create endpoint returns a blank count document that is then filled by merging
            // the route, date, source documents and lines.
            var conteo = (JObject)d.Enviar(HttpMethod.Get, "api/distribucion/conteos/create", null);
            conteo.Merge(new JObject
            {
                ["IdRutaReparto"] = idRuta, ["idSucursal"] = 1, ["fechaAfectacion"] = new DateTimeOffset(DateTime.Today), ["DocumentosConteo"] = conteoDocs,
                ["details"] = partidas
            });
            string idConteo = (string)d.Enviar(HttpMethod.Post, "api/distribucion/conteos/enqueue-conteo", conteo)["identity"];
            JObject contado = d.Leer("api/distribucion/conteos/", idConteo);
            // The test expects status 2 together with a non-empty IdVenta for the missing unit.
            Assert.Equal(2, (int)contado["status"]);
            Assert.NotEqual(string.Empty, (string)contado["IdVenta"]);
            // Of the 5 units in the route warehouse, the 4 counted move out, leaving 1.
            Assert.Equal(new[] { 1m, 0m }, d.Stock(almacenRuta));
            Assert.Equal(llenos + 4, d.Stock(d.Llenos)[0]);
            Assert.True((bool)d.Enviar(HttpMethod.Get, "api/distribucion/conteos/ruta-procesada?idRutaReparto=" + idRuta + "&fechaCobro=" + hoy, null));
            Assert.Contains(d.Enviar(HttpMethod.Get, "api/distribucion/rutas-reparto/rutas-conteo-pendientes?idSucursal=1&fecha=" + hoy, null),
                r => (int)r["idRutaReparto"] == idRuta && (string)r["idConteo"] == idConteo);

            // Cancelación de facturas rechazadas en los dos orígenes: la venta con rechazo parcial conserva su cuenta por cobrar (el
            // total no cambió); el pedido rechazado completo no generó cuenta por cobrar y queda en la bitácora de errores
            d.Enviar(HttpMethod.Get, "api/distribucion/clientes/cancelar-facturas?fecha=" + hoy + "&idSucursal=1", null);
            // Expected queue reference for this run: branch 1 followed by today's date in the
            // current culture's default DateTime format.
            string referencia = "1-" + DateTime.Parse(hoy).ToString();
            Esperar(() => Trabajo("DIST_CANCEL_FAC_RECH", referencia), j => j != null && (bool)j["completado"], "se cancelan las facturas rechazadas");
            // COUNT is converted with Convert.ToInt64 before comparing it to 2L; the test expects
            // two log rows for the rejected order with this message.
            Assert.Equal(2L, Convert.ToInt64(DistribucionBase.Escalar("SELECT COUNT(*) FROM Distribution.CancelacionesLog WHERE IdPedidoDorrivan = @p AND MsgError = @m",
                ("@p", rechazado), ("@m", "El pedido aún no tiene CxC generada"))));
            // The receivable of the partly rejected sale is expected to stay at status 2 after
            // cancellation.
            Assert.Equal(2, (int)DistribucionBase.Escalar("SELECT x.IdStatus FROM Credit.CuentasPorCobrarTit x WHERE x.IdDocumentoRef = @v", ("@v", venta)));
        }

        /// <summary>
        /// Tres pedidos descargados del dispositivo (con su precio de 99) se encolan con el origen 36; el ejecutor de la cola
        /// los tasa con los precios del servidor, los guarda y los aplica (cargados). El primero es de otra sucursal, en cuya zona
        /// de venta el artículo lleva IVA: cada pedido se tasa con la zona de su sucursal, así que sólo ése lleva el IVA.
        /// </summary>
        [Fact]
        public void PedidosDelDispositivo_SeEncolanYSeGuardanAplicadosConLosPreciosDelServidor()
        {
            int idRuta = DistribucionBase.Id(d.RutaReparto());
            string referencia = DistribucionBase.Codigo();
            // The order line uses a distribution product, but prices and taxes are set on the
            // sales article linked to it, so the article id is read from the product.
            int articulo = (int)d.Enviar(HttpMethod.Get, "api/distribucion/productos/get-detail-id?itemID=" + d.Producto, null)["articulo"]["identity"];
            int zonaNorte = DistribucionBase.Id(d.Guardar("api/ventas/zonasventa/", new JObject { ["nombre"] = "Norte" }));
            int iva = DistribucionBase.Id(d.Guardar("api/contabilidad/impuestos/", new JObject { ["nombre"] = "IVA", ["factor"] = "T" }));
            var articuloVentas = (JObject)d.Enviar(HttpMethod.Get, "api/ventas/articulos/get-detail-id?itemID=" + articulo, null);
            // Replaces the article's tax list with one 16% IVA entry that applies only in the
            // Norte sales zone.
            articuloVentas["impuestos"] = new JArray(new JObject
            {
                ["id"] = 0, ["state"] = "ADDED", ["idImpuesto"] = iva, ["idZonaVenta"] = zonaNorte, ["tasaOCuota"] = 0.16m
            });
            d.Enviar(HttpMethod.Post, "api/ventas/articulos/update", articuloVentas);
            string codigo = DistribucionBase.Codigo();
            // The branch row is inserted by SQL, and the RETURNING clause yields its new id as a
            // scalar.
            int norte = Convert.ToInt32(DistribucionBase.Escalar("INSERT INTO dbo.Sucursales (Codigo, IdEmpresa, Nombre) VALUES (@c, 1, @c) RETURNING IdSucursal",
                ("@c", codigo)));
            // The sales branch row ties the new branch to the Norte zone, which is what makes its
            // order taxable.
            DistribucionBase.Sql("INSERT INTO Sales.Sucursales (IdSucursal, Codigo, IdEmpresa, IdZonaVenta) VALUES (@s, @c, 1, @z)", ("@s", norte), ("@c", codigo),
                ("@z", zonaNorte));
            // Three orders share one referencia: 5 units for Norte, and 4 and 6 units for branch
            // 1; every line carries a price of 99 that the server is expected to replace.
            var pedidos = new JArray(new[] { (norte, 5m), (1, 4m), (1, 6m) }.Select(p => new JObject
            {
                ["idSucursal"] = p.Item1, ["idCliente"] = d.Cliente, ["idRutaPreventa"] = d.RutaPreventa, ["idRutaReparto"] = idRuta, ["idFormaVenta"] = d.FormaVenta,
                ["idTipoPago"] = d.TipoPago, ["fechaEntrega"] = DateTimeOffset.Now, ["referencia"] = referencia,
                ["details"] = new JArray(new JObject
                {
                    ["ID"] = 0, ["State"] = "ADDED", ["IdProducto"] = d.Producto, ["IdUnidadMedida"] = d.Pieza, ["CantidadPTA"] = p.Item2, ["CantidadVTA"] = p.Item2,
                    ["PrecioUnitario"] = 99
                })
            }));
            // Taken before enqueueing so the job search window, from one minute before to ten
            // minutes after, includes the new job.
            DateTimeOffset ahora = DateTimeOffset.Now;
            // The orders travel as a JSON string inside Pedidos, not as a nested array.
            d.Enviar(HttpMethod.Post, Pedidos + "encolar-pedidos-dispositivo", new JObject { ["IdRuta"] = idRuta, ["Fecha"] = hoy, ["Pedidos"] = pedidos.ToString() });

            string lista = "api/kernel/queue/job-sources/job-list-id?idJobOrigen=36&fechaInicial=" + Uri.EscapeDataString(ahora.AddMinutes(-1).ToString("o")) +
                "&fechaFinal=" + Uri.EscapeDataString(ahora.AddMinutes(10).ToString("o"));
            // Waits until the job whose reference starts with "IdRuta=<route>-" either completes
            // or records errors; Assert.True then fails with the job JSON when it only has errors.
            JToken trabajo = Esperar(() => ((JArray)d.Enviar(HttpMethod.Get, lista, null)).FirstOrDefault(j => ((string)j["referencia"]).StartsWith("IdRuta=" + idRuta + "-")),
                j => j != null && ((bool)j["completado"] || (int)j["cantidadErrores"] > 0), "se procesan los pedidos del dispositivo");
            Assert.True((bool)trabajo["completado"], trabajo.ToString());

            // El precio del servidor: el que da Ventas al artículo del producto para el cliente del pedido, la empresa y la zona de venta
            // de la sucursal
            int zona = (int)d.Enviar(HttpMethod.Get, "api/ventas/sucursales/get-detail-id?itemID=1", null)["idZonaVenta"];
            decimal precio = (decimal)d.Enviar(HttpMethod.Get, "api/ventas/articulos/precio-cliente?idArticulo=" + articulo + "&idCliente=" + d.Cliente +
                "&idEmpresa=1&idZonaVenta=" + zona, null)["precioBase"];
            Assert.NotEqual(99m, precio);
            // All three orders must be saved under the shared referencia at workflow step 2.
            Assert.Equal(3L, Convert.ToInt64(DistribucionBase.Escalar("SELECT COUNT(*) FROM Distribution.Pedidos WHERE Referencia = @r AND IdWorkflowStep = 2",
                ("@r", referencia))));
            // Index 0 checks the 4-unit order and index 1 the 6-unit order, both from branch 1,
            // telling them apart by CantidadPTA.
            Assert.Equal(new[] { precio, precio }, Enumerable.Range(0, 2).Select(i => Convert.ToDecimal(DistribucionBase.Escalar("SELECT x.PrecioUnitario FROM " +
                "Distribution.PedidosDet x JOIN Distribution.Pedidos p ON p.IdPedido = x.IdPedido WHERE p.Referencia = @r AND x.CantidadPTA = @c",
                ("@r", referencia), ("@c", i == 0 ? 4m : 6m)))));
            // Sólo el pedido de Norte lleva el IVA de la zona de su sucursal
            string impuestos = "SELECT {0} FROM Distribution.PedidosImpuestosDet x JOIN Distribution.Pedidos p ON p.IdPedido = x.IdPedido " +
                "WHERE p.Referencia = @r AND p.IdSucursal = @s";
            // The Norte order must have a tax row at the 0.16 rate set for its zone.
            Assert.Equal(0.16m, Convert.ToDecimal(DistribucionBase.Escalar(string.Format(impuestos, "x.TasaOCuota"), ("@r", referencia), ("@s", norte))));
            // The same query with COUNT(*) confirms that branch 1's orders got no tax rows.
            Assert.Equal(0L, Convert.ToInt64(DistribucionBase.Escalar(string.Format(impuestos, "COUNT(*)"), ("@r", referencia), ("@s", 1))));
        }

        /// <summary>
        /// Una carga nueva con dos productos sueltos (sin documentos) se carga por la API: los dos van en un solo traspaso de
        /// complemento, que se guarda, activa, aparta y aplica una vez; lo cargado pasa del almacén de carga al de la ruta.
        /// </summary>
        [Fact]
        public void CargaFisica_ProductosSueltosVanEnUnSoloTraspasoDeComplemento()
        {
            JObject ruta = d.RutaReparto();
            int almacenRuta = (int)ruta["idAlmacen"];
            decimal carga = d.Stock(d.Carga)[0];
            // Each product line below gets its own DeepClone of this detail, so no token is shared
            // between lines.
            JToken producto = d.Enviar(HttpMethod.Get, "api/distribucion/productos/get-detail-id?itemID=" + d.Producto, null);
            var cargaFisica = (JObject)d.Enviar(HttpMethod.Get, "api/distribution/cargas-fisicas/create", null);
            cargaFisica.Merge(new JObject
            {
                ["idSucursal"] = 1, ["idRutaReparto"] = DistribucionBase.Id(ruta),
                ["productos"] = new JArray(new[] { 2m, 3m }.Select(cantidad => new JObject
                {
                    ["ID"] = 0, ["State"] = "ADDED", ["idProducto"] = d.Producto, ["cantidad"] = cantidad, ["producto"] = producto.DeepClone()
                }))
            });
            var cargada = (JObject)d.Enviar(HttpMethod.Post, "api/distribution/cargas-fisicas/cargar-documentos", cargaFisica);
            Assert.NotEqual(string.Empty, (string)cargada["idTraspaso"]);
            Assert.Equal(2, ((JArray)cargada["productos"]).Count);
            // The two loose lines move 2 + 3 = 5 units out of the carga warehouse.
            Assert.Equal(carga - 5, d.Stock(d.Carga)[0]);
            // The route warehouse receives the 5 units directly as loaded stock, with nothing left
            // reserved.
            Assert.Equal(new[] { 5m, 0m }, d.Stock(almacenRuta));
        }

        /// <summary>
        /// Un pedido con dos partidas con IVA guarda en su total sólo los impuestos de las partidas vigentes: al borrar una
        /// partida, ni su importe ni su impuesto quedan en el total guardado.
        /// </summary>
        [Fact]
        public void Pedido_PartidaBorradaNoSumaSusImpuestosAlTotal()
        {
            int iva = DistribucionBase.Id(d.Guardar("api/contabilidad/impuestos/", new JObject { ["nombre"] = "IVA", ["factor"] = "T" }));
            JObject Partida(decimal cantidad) => new JObject
            {
                ["IdProducto"] = d.Producto, ["IdUnidadMedida"] = d.Pieza, ["CantidadPTA"] = cantidad, ["CantidadVTA"] = cantidad, ["PrecioUnitario"] = 15,
                ["impuestos"] = new JArray(new JObject { ["idImpuesto"] = iva, ["impuesto"] = new JObject { ["identity"] = iva }, ["base"] = 15,
                    ["tasaOCuota"] = 0.16m, ["tipoFactor"] = "T", ["tipoAplicacion"] = "T" })
            };
            JObject pedido = d.Documento(Pedidos, new JObject
            {
                ["idCliente"] = d.Cliente, ["idRutaPreventa"] = d.RutaPreventa, ["idRutaReparto"] = DistribucionBase.Id(d.RutaReparto()),
                ["idFormaVenta"] = d.FormaVenta, ["idTipoPago"] = d.TipoPago, ["fechaEntrega"] = DateTimeOffset.Now
            }, Partida(2), Partida(1));
            string id = (string)pedido["identity"];
            // Two lines of 2 and 1 units at 15 with 16% tax: (30 + 15) × 1.16 = 52.2.
            Assert.Equal(52.2m, Convert.ToDecimal(DistribucionBase.Escalar("SELECT x.Total FROM Distribution.Pedidos x WHERE x.IdPedido = @p", ("@p", id))));

            // Read back from the saved order, where the field comes with a lowercase name; the
            // 1-unit line is the one removed.
            JObject borrada = (JObject)pedido["details"].Single(p => (decimal)p["cantidadPTA"] == 1);
            borrada["State"] = "DELETED";
            d.Enviar(HttpMethod.Post, Pedidos + "update", pedido);
            // Only the 2-unit line remains: 30 × 1.16 = 34.8.
            Assert.Equal(34.8m, Convert.ToDecimal(DistribucionBase.Escalar("SELECT x.Total FROM Distribution.Pedidos x WHERE x.IdPedido = @p", ("@p", id))));
        }

        [Fact]
        public void CierreDeConteo_UnaVezPorDia()
        {
            // A date 400 days back keeps this close from meeting any count closed by the other
            // tests, which all run on today.
            string fecha = DateTime.Today.AddDays(-400).ToString("yyyy-MM-dd");
            // Closing the same day twice must fail the second time, and cancelling twice must fail
            // the second time; d.Error is used where the call has to fail.
            d.Enviar(HttpMethod.Post, "api/distribucion/conteos/cerrar?fecha=" + fecha + "&idSucursal=1", null);
            d.Error(HttpMethod.Post, "api/distribucion/conteos/cerrar?fecha=" + fecha + "&idSucursal=1", null);
            d.Enviar(HttpMethod.Post, "api/distribucion/conteos/cancelar-cierre?fecha=" + fecha + "&idSucursal=1", null);
            d.Error(HttpMethod.Post, "api/distribucion/conteos/cancelar-cierre?fecha=" + fecha + "&idSucursal=1", null);
        }

        [Fact]
        public void Vale_SuPagoBajaElSaldoYAlCancelarseLoDevuelve()
        {
            JObject ruta = d.RutaReparto();
            decimal vales = d.Stock(d.Vales)[0];
            int tipo = DistribucionBase.Id(d.Guardar("api/distribucion/vales-tipos/", new JObject { ["nombre"] = "Cortesía", ["idTipoConteo"] = d.TipoConteo }));
            JObject vale = d.Documento(Vales, new JObject
            {
                ["idValeTipo"] = tipo, ["idCliente"] = d.Cliente, ["idRutaReparto"] = DistribucionBase.Id(ruta), ["fechaEntrega"] = hoy, ["fechaVencimiento"] = hoy
            }, new JObject { ["IdProducto"] = d.Producto, ["IdUnidadMedida"] = d.Pieza, ["Cantidad"] = 5, ["PrecioUnitario"] = 15 });
            string id = (string)vale["identity"];
            // A new voucher line's balance equals its quantity, 5.
            Assert.Equal(5m, (decimal)vale["details"][0]["saldo"]);
            // Advances the voucher through steps 1 to 3, after which the vale warehouse holds 5
            // more units.
            for (int paso = 1; paso <= 3; paso++)
                d.Avanzar(Vales, id, paso);
            Assert.Equal(vales + 5, d.Stock(d.Vales)[0]);

            // Paying 3 sold plus 1 returned against a balance of 5 leaves 5 - 3 - 1 = 1.
            JObject pago = d.Documento(Pagos, new JObject { ["idVale"] = id, ["idDivisa"] = d.Divisa, ["tipoCambio"] = 1 },
                new JObject { ["IdProducto"] = d.Producto, ["CantidadREC"] = 1, ["CantidadVTA"] = 3, ["CantidadSaldo"] = 5, ["PrecioUnitario"] = 15 });
            d.Avanzar(Pagos, (string)pago["identity"], 1);
            JObject pagado = d.Leer(Vales, id);
            Assert.Equal(1m, (decimal)pagado["details"][0]["saldo"]);
            Assert.Equal(1, (int)pagado["pagos"]);
            Assert.NotEqual(string.Empty, (string)d.Leer(Pagos, (string)pago["identity"])["idVenta"]);
            JToken pendiente = ((JArray)d.Enviar(HttpMethod.Get, Pagos + "get-pendientes?fechaIni=" + hoy + "&fechaFin=" + hoy + "&filtro=CAPTURA&idSucursal=1", null))
                .Single(v => (string)v["idVale"] == id);
            // The pending entry reflects that remaining balance: 1 unit at 15 gives a total of 15.
            Assert.Equal(new[] { 1m, 15m }, new[] { (decimal)pendiente["totalCantidad"], (decimal)pendiente["total"] });

            var excede = (JObject)d.Enviar(HttpMethod.Get, Pagos + "create", null);
            excede.Merge(new JObject
            {
                ["idSucursal"] = 1, ["idVale"] = id,
                ["details"] = new JArray(new JObject { ["ID"] = 0, ["State"] = "ADDED", ["IdProducto"] = d.Producto, ["CantidadVTA"] = 2, ["CantidadSaldo"] = 1 })
            });
            // A second payment for 2 units against the remaining balance of 1 must be rejected.
            Assert.Contains("no puede ser superior al saldo", d.Error(HttpMethod.Post, Pagos + "update", excede));

            // Moving the payment back a step undoes it, so the balance returns to the full 5.
            d.Enviar(HttpMethod.Post, Pagos + "previous-step?documentID=" + (string)pago["identity"], new JObject());
            Assert.Equal(5m, (decimal)d.Leer(Vales, id)["details"][0]["saldo"]);
        }

        [Fact]
        public void LoteImpresionCFDI_TomaLosComprobantesTimbradosDelDiaDelReceptor()
        {
            // Receptor code unique to this run, so that only this test's receipts match it.
            string rfc = "R" + DistribucionBase.Codigo().Substring(1, 9).ToUpper() + "AB";
            string Insertar(string receptor, bool credito, bool cancelado)
            {
                // Receipt id of "999" plus 15 hex characters of a new GUID, also reused as the
                // receipt's Referencia.
                string id = "999" + Guid.NewGuid().ToString("N").Substring(0, 15);
                DistribucionBase.Sql("INSERT INTO Accounting.Comprobantes (IdComprobante, FechaSys, IdSucursal, IdStatus, UUID, RFCReceptor, Credito, Cancelado, Referencia) " +
                    "VALUES (@id, CURRENT_DATE, 1, 2, @uuid, @rfc, @credito, @cancelado, @id)", ("@id", id), ("@uuid", Guid.NewGuid().ToString()), ("@rfc", receptor),
                    ("@credito", credito), ("@cancelado", cancelado));
                return id;
            }
            // Of the four stamped receipts, only this one matches the run's receptor, is not on
            // credit and is not cancelled, so the batch is expected to hold exactly 1.
            Insertar(rfc, false, false);
            Insertar(rfc, true, false);
            Insertar(rfc, false, true);
            Insertar("XAXX010101000", false, false);

            d.Enviar(HttpMethod.Get, "api/distribucion/clientes/impresion-lote-cfdi?fechaComprobantes=" + hoy + "&idSucursal=1&rfc=" + rfc + "&condicionesPago=E", null);
            // The newest batch of the day is taken as the one just requested, then polled by its
            // id until it is complete.
            JToken lote = ((JArray)d.Enviar(HttpMethod.Get, "api/distribucion/clientes/lotes-cfdi?idSucursal=1&fechaLotes=" + hoy, null)).Last();
            lote = Esperar(() => ((JArray)d.Enviar(HttpMethod.Get, "api/distribucion/clientes/lotes-cfdi?idSucursal=1&fechaLotes=" + hoy, null))
                .Single(l => (int)l["id"] == (int)lote["id"]), l => (bool)l["completado"], "se genera el lote");
            Assert.Equal(1, (int)lote["cantidad"]);
            // El comprobante sin XML no da PDF: el lote queda sin archivos
            Assert.Empty(d.Enviar(HttpMethod.Get, "api/distribucion/clientes/archivos-lote-impresion?idLote=" + (int)lote["id"], null));
        }

        [Fact]
        public void Dispositivo_CatalogosDeLaRutaDePreventaYClientesDeLaZona()
        {
            // The endpoint returns one XML DataSet per string; the tests read index 0 for
            // Clientes, 1 for Productos and 5 for TiposPedido.
            string[] catalogos = d.Enviar(HttpMethod.Get, "api/distribucion/rutas-preventa/load-catalogs?idRutaPreventa=" + d.RutaPreventa + "&fecha=" + hoy, null)
                .ToObject<string[]>();
            DataTable Tabla(int i, string nombre)
            {
                var ds = new DataSet();
                // The DataSet is read without a schema, so every column comes back as text and the
                // ids are compared as strings.
                ds.ReadXml(new StringReader(catalogos[i]));
                return ds.Tables[nombre];
            }
            Assert.Contains(Tabla(0, "Clientes").Rows.Cast<DataRow>(), r => (string)r["IdCliente"] == d.Cliente.ToString());
            Assert.Contains(Tabla(1, "Productos").Rows.Cast<DataRow>(), r => (string)r["IdProducto"] == d.Producto.ToString());
            Assert.Contains(Tabla(5, "TiposPedido").Rows.Cast<DataRow>(), r => (string)r["IdFormaVenta"] == d.FormaVenta.ToString());

            // The territory service needs an open connection, which the finally block always
            // closes, whether the assertion passes or fails.
            IDbConnection cn = DataServices.OpenConnection();
            try
            {
                // The zone polygon around 20.67, -103.35 is converted to Position points so the
                // service can return the customers located inside it.
                var zona = DistribucionBase.Poligono(20.67, -103.35).Select(p => new Position((double)p["lat"], (double)p["lng"])).ToList();
                Assert.Contains(new TerritoryService(d.Sesion, cn).GetClientes(zona), c => c.IdCliente == d.Cliente);
            }
            finally
            {
                DataServices.CloseConnection(cn);
            }
        }
    }
}
