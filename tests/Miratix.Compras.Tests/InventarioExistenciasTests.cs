/*
 * Exercises inventory stock end to end, mostly through the HTTP API and in places through service
 * classes on a directly opened connection. The shared InventarioBase helper `inv` creates
 * articles, warehouses and documents, moves documents forward with Avanzar or cancels them with
 * Regresar, and reads stock as three numbers: available, reserved and in transit. Tests build
 * their own articles, so their amounts start at zero and stay apart from other tests in the "Host"
 * collection. Tests that use AreaService or PaqueteService open a connection and close it in a
 * finally block.
 */
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using Miratix.Business.Inventario;
using Miratix.Data;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.Compras.Tests
{
    /// <summary>
    /// Las existencias de Inventario (008) movidas de punta a punta: entradas y salidas aplicadas y canceladas por su flujo,
    /// lotes FIFO, traspasos y transferencias entre almacenes, cierre de corte con conteo físico y armado de paquetes.
    /// Existencias en piezas (la caja es de 10); Stock da disponible, apartado y en tránsito.
    /// </summary>
    [Collection("Host")]
    public class InventarioExistenciasTests
    {
        /// <summary>
        /// Route prefixes for entry and exit documents. Detalle and the next-step call add their
        /// action names to these prefixes.
        /// </summary>
        private const string Entradas = "api/inventario/entradas/", Salidas = "api/inventario/salidas/";
        /// <summary>
        /// The helper does the requests and holds the session, user, warehouses, units (Pieza,
        /// Caja), concepts and the ids the tests reuse.
        /// </summary>
        private readonly InventarioBase inv;

        public InventarioExistenciasTests(MiratixHost host)
        {
            // xUnit creates a new instance of the class for every test, so every test gets its
            // helper from the shared host here.
            inv = InventarioBase.De(host);
        }

        private JToken Detalle(string ruta, JObject doc)
        {
            // Only the "identity" of `doc` is read. This lets a test pass a throwaway JObject that
            // holds just an id, as the traspaso test does for its linked movements.
            return inv.Enviar(HttpMethod.Get, ruta + "get-detail?documentID=" + (string)doc["identity"], null);
        }

        [Fact]
        public void Entrada_SubeExistenciaAlCostoPromedio_YSuCancelacionLaQuita()
        {
            int art = inv.Articulo();
            // Two boxes at 100 each are 20 pieces at 10 per piece. Avanzar step 1 applies the
            // entry to stock.
            JObject cajas = inv.Documento(Entradas, new JObject { ["idAlmacen"] = inv.Almacen1, ["idConcepto"] = inv.ConceptoEntrada },
                new JObject { ["IdArticuloStock"] = art, ["Cantidad"] = 2, ["IdUnidadMedida"] = inv.Caja, ["CostoUnitario"] = 100 });
            inv.Avanzar(Entradas, cajas, 1);
            // Entrar creates and applies a 10-piece entry at 13 in one call and returns the
            // document. Average cost is (20×10 + 10×13) / 30 = 11, and the last cost is 13.
            JObject piezas = inv.Entrar(inv.Almacen1, art, 10, 13);

            JToken stock = inv.Enviar(HttpMethod.Get, "api/inventario/almacenes/stock?idAlmacen=" + inv.Almacen1 + "&idArticuloStock=" + art, null);
            Assert.Equal(30m, (decimal)stock["disponible"]);
            Assert.Equal(11m, (decimal)stock["costoPromedio"]);
            Assert.Equal(13m, (decimal)stock["ultimoCosto"]);
            Assert.Equal("P", (string)Detalle(Entradas, piezas)["estatusInventario"]);

            // Cancelling only the piece entry leaves the 20 pieces from the boxes, and the
            // document status goes back to 0.
            inv.Regresar(Entradas, piezas);
            Assert.Equal(new[] { 20m, 0m, 0m }, inv.Stock(inv.Almacen1, art));
            Assert.Equal(0, (int)Detalle(Entradas, piezas)["status"]);
        }

        /// <summary>La configuración de stock guardada por artículo conserva la clave del método de valuación, no su texto.</summary>
        [Fact]
        public void StockPorArticulo_GuardaLaClaveDelMetodoDeValuacion()
        {
            int art = inv.Articulo();
            // The body sends both the key "P" and its display text. The assertion below checks
            // that the key is what gets stored.
            inv.Enviar(HttpMethod.Post, "api/inventario/almacenes/update-stock-by-article?idArticulo=" + art, new JObject
            {
                ["idAlmacen"] = inv.Almacen1, ["stockMaximo"] = 50, ["metodoValuacion"] = "P", ["metodoValuacionDspl"] = "Promedio"
            });
            JToken stock = inv.Enviar(HttpMethod.Get, "api/inventario/almacenes/stock?idAlmacen=" + inv.Almacen1 + "&idArticuloStock=" + art, null);
            Assert.Equal("P", (string)stock["metodoValuacion"]);
            Assert.Equal(50m, (decimal)stock["stockMaximo"]);
        }

        [Fact]
        public void Salida_ConLotesFIFO_TomaPrimeroElLoteMasAntiguoASuCosto()
        {
            // A lot-managed article with valuation method "F". Each Entrar below creates one lot:
            // 5 pieces at 8, then 4 pieces at 11.
            int art = inv.Articulo(true, "F");
            inv.Entrar(inv.Almacen1, art, 5, 8);
            inv.Entrar(inv.Almacen1, art, 4, 11);
            JObject salida = inv.Documento(Salidas, new JObject { ["idAlmacen"] = inv.Almacen1, ["idConcepto"] = inv.ConceptoSalida },
                new JObject { ["IdArticuloStock"] = art, ["Cantidad"] = 7, ["IdUnidadMedida"] = inv.Pieza });
            inv.Avanzar(Salidas, salida, 1);

            JToken leida = Detalle(Salidas, salida);
            // A 7-piece exit takes all 5 pieces of the older lot at 8 and 2 pieces of the newer
            // lot at 11, for a cost of 40 + 22 = 62. Ordering the lines by idLote makes the check
            // independent of the order in which the lines are returned.
            Assert.Equal(new[] { "5:8", "2:11" }, leida["details"].OrderBy(d => (int)d["idLote"])
                .Select(d => (decimal)d["cantidad"] + ":" + (decimal)d["costoUnitario"]).ToArray());
            Assert.Equal(62m, (decimal)leida["totalCosto"]);
            Assert.Equal(new[] { 2m, 0m, 0m }, inv.Stock(inv.Almacen1, art));
            JToken lotes = inv.Enviar(HttpMethod.Get, "api/inventory/articulos-stock/existencia-lotes?idArticuloStock=" + art + "&idAlmacen=" + inv.Almacen1, null);
            // Only the newer lot still has stock left, 4 − 2 = 2, so exactly one lot is listed.
            Assert.Equal(2m, (decimal)lotes.Single()["disponible"]);
        }

        [Fact]
        public void Salida_EnCajasDeArticuloConSeries_SacaUnaPiezaPorNumeroDeSerie()
        {
            // The article is saved directly with lots and serial numbers turned on, so each
            // received piece carries its own serial.
            int art = InventarioBase.Id(inv.Guardar("api/inventory/articulos-stock/", new JObject
            {
                ["nombre"] = "Artículo con series", ["descripcion"] = "", ["gtin"] = "", ["origen"] = "", ["idUnidadMedida"] = inv.Pieza,
                ["manejaLotes"] = true, ["manejaSeries"] = true, ["metodoValuacion"] = "F"
            }));
            // Ten one-piece lines with serials that include the article id, so the serials do not
            // collide with those of other runs.
            JObject entrada = inv.Documento(Entradas, new JObject { ["idAlmacen"] = inv.Almacen1, ["idConcepto"] = inv.ConceptoEntrada },
                Enumerable.Range(1, 10).Select(i => new JObject
                {
                    ["IdArticuloStock"] = art, ["Cantidad"] = 1, ["IdUnidadMedida"] = inv.Pieza, ["CostoUnitario"] = 5, ["NumeroSerie"] = "S" + art + "-" + i
                }).ToArray());
            inv.Avanzar(Entradas, entrada, 1);

            // Una caja (10 piezas): una partida por número de serie, cada una de una décima de caja.
            JObject salida = inv.Documento(Salidas, new JObject { ["idAlmacen"] = inv.Almacen1, ["idConcepto"] = inv.ConceptoSalida },
                new JObject { ["IdArticuloStock"] = art, ["Cantidad"] = 1, ["IdUnidadMedida"] = inv.Caja });
            inv.Avanzar(Salidas, salida, 1);

            JToken leida = Detalle(Salidas, salida);
            // Ten distinct serials whose quantities add up to one box show that the box was split
            // into ten tenths.
            Assert.Equal(10, leida["details"].Select(d => (string)d["numeroSerie"]).Distinct().Count());
            Assert.Equal(1m, leida["details"].Sum(d => (decimal)d["cantidad"]));
            Assert.Equal(new[] { 0m, 0m, 0m }, inv.Stock(inv.Almacen1, art));
        }

        [Fact]
        public void Salida_SinExistenciaSuficiente_NoSeAplica()
        {
            int art = inv.Articulo();
            inv.Entrar(inv.Almacen1, art, 3, 1);
            JObject salida = inv.Documento(Salidas, new JObject { ["idAlmacen"] = inv.Almacen1, ["idConcepto"] = inv.ConceptoSalida },
                new JObject { ["IdArticuloStock"] = art, ["Cantidad"] = 5, ["IdUnidadMedida"] = inv.Pieza });

            // Requesting 5 pieces when only 3 exist makes the step-1 transition fail with the
            // shortage message. Stock is checked afterwards to show that nothing moved.
            string error = inv.Error(HttpMethod.Post, Salidas + "next-step?documentID=" + (string)salida["identity"] + "&idWorkflowStep=1", new JObject());
            Assert.Contains("No hay disponible suficiente", error);
            Assert.Equal(new[] { 3m, 0m, 0m }, inv.Stock(inv.Almacen1, art));
        }

        [Fact]
        public void Traspaso_MueveLaExistenciaDeUnAlmacenAOtro_YSuCancelacionLaRegresa()
        {
            const string ruta = "api/inventario/traspasos-tit/";
            int art = inv.Articulo(true, "F");
            inv.Entrar(inv.Almacen1, art, 10, 4);
            // A traspaso names both the origin and the destination warehouse, so applying step 1
            // moves the stock at once.
            JObject traspaso = inv.Documento(ruta, new JObject
            {
                ["idConcepto"] = inv.ConceptoSalida, ["idAlmacenOrigen"] = inv.Almacen1, ["idAlmacenDestino"] = inv.Almacen2
            }, new JObject { ["IdArticuloStock"] = art, ["CantidadEnviada"] = 6, ["IdUnidadMedida"] = inv.Pieza });
            inv.Avanzar(ruta, traspaso, 1);

            Assert.Equal(new[] { 4m, 0m, 0m }, inv.Stock(inv.Almacen1, art));
            Assert.Equal(new[] { 6m, 0m, 0m }, inv.Stock(inv.Almacen2, art));
            JToken leido = Detalle(ruta, traspaso);
            // Applying the traspaso creates an exit and an entry movement, linked as
            // idMovimientoOUT and idMovimientoIN. Both are read through the regular document
            // routes.
            Assert.Equal("P", (string)Detalle(Salidas, new JObject { ["identity"] = leido["idMovimientoOUT"] })["estatusInventario"]);
            Assert.Equal("P", (string)Detalle(Entradas, new JObject { ["identity"] = leido["idMovimientoIN"] })["estatusInventario"]);
            JToken lotes = inv.Enviar(HttpMethod.Get, "api/inventory/articulos-stock/existencia-lotes?idArticuloStock=" + art + "&idAlmacen=" + inv.Almacen2, null);
            // The lot in the destination keeps the origin cost of 4.
            Assert.Equal(4m, (decimal)lotes.Single()["costo"]);

            // Cancelling the traspaso must undo both movements: 10 pieces back in Almacen1 and
            // none in Almacen2.
            inv.Regresar(ruta, traspaso);
            Assert.Equal(new[] { 10m, 0m, 0m }, inv.Stock(inv.Almacen1, art));
            Assert.Equal(new[] { 0m, 0m, 0m }, inv.Stock(inv.Almacen2, art));
        }

        [Fact]
        public void Transferencia_SeAparta_SeEnvia_YAlRecibirseEntraAlAlmacenDestino()
        {
            const string ruta = "api/inventario/transferencias-tit/";
            int art = inv.Articulo();
            inv.Entrar(inv.Almacen1, art, 10, 2);
            // A transferencia names only the destination branch. The destination warehouse is
            // supplied later, when the goods are received.
            JObject transferencia = inv.Documento(ruta, new JObject { ["idAlmacenOrigen"] = inv.Almacen1, ["idSucursalDestino"] = 1 },
                new JObject { ["IdArticuloStock"] = art, ["CantidadEnviada"] = 4, ["IdUnidadMedida"] = inv.Pieza });

            // Las partidas borradas no cuentan: una borrada en cero no estorba y sin partidas vivas se rechaza.
            var conBorrada = (JObject)transferencia.DeepClone();
            ((JArray)conBorrada["details"]).Add(new JObject { ["IdArticuloStock"] = art, ["CantidadEnviada"] = 0, ["IdUnidadMedida"] = inv.Pieza, ["State"] = "DELETED" });
            // Both variants are deep clones, so `transferencia` stays unchanged for the Avanzar
            // calls that follow.
            inv.Enviar(HttpMethod.Post, ruta + "update", conBorrada);
            var sinPartidas = (JObject)transferencia.DeepClone();
            // Marking the only live line as deleted leaves no lines, and the update is rejected.
            sinPartidas["details"][0]["state"] = "DELETED";
            Assert.Contains("El traspaso debe contener al menos una partida.", inv.Error(HttpMethod.Post, ruta + "update", sinPartidas));

            inv.Avanzar(ruta, transferencia, 1);
            // Step 1 moves 4 pieces from available to reserved, and the available amount stays at
            // 10.
            Assert.Equal(new[] { 10m, 4m, 0m }, inv.Stock(inv.Almacen1, art));
            inv.Avanzar(ruta, transferencia, 2);
            // Step 2 moves the 4 reserved pieces to in transit.
            Assert.Equal(new[] { 10m, 0m, 4m }, inv.Stock(inv.Almacen1, art));
            // Step 3 receives the goods into Almacen2, which is passed in the step body. The 4
            // in-transit pieces leave the origin, whose available amount drops to 6, and become
            // available in the destination.
            inv.Avanzar(ruta, transferencia, 3, new JObject { ["idAlmacenDestino"] = inv.Almacen2 });
            Assert.Equal(new[] { 6m, 0m, 0m }, inv.Stock(inv.Almacen1, art));
            Assert.Equal(new[] { 4m, 0m, 0m }, inv.Stock(inv.Almacen2, art));
            JToken recibida = Detalle(ruta, transferencia);
            Assert.Equal(inv.Almacen2, (int)recibida["idAlmacenDestino"]);
            Assert.Equal(4m, (decimal)recibida["details"].Single()["cantidadRecibida"]);
            Assert.NotEqual(default(DateTime), (DateTime)recibida["fechaEnvio"]);
            Assert.NotEqual(default(DateTime), (DateTime)recibida["fechaRecepcion"]);
        }

        [Fact]
        public void CierreDeCorteConAjuste_LlevaLaExistenciaAlConteoFisico()
        {
            int area = InventarioBase.Id(inv.Guardar("api/inventario/areas/", new JObject { ["nombre"] = "Conteo" }));
            int almacen = inv.Almacen(area, "Conteo");
            JToken corte = inv.Enviar(HttpMethod.Get, "api/inventario/areas/abrir-corte?idArea=" + area + "&idTurno=0&idUsuario=" + inv.IdUsuario, null);
            // A second opening for an area that already has an open cut is expected to be
            // rejected.
            inv.Error(HttpMethod.Get, "api/inventario/areas/abrir-corte?idArea=" + area + "&idTurno=0&idUsuario=" + inv.IdUsuario, null);
            int art = inv.Articulo();
            inv.Entrar(almacen, art, 10, 3);

            IDbConnection connection = DataServices.OpenConnection();
            try
            {
                var areas = new AreaService(inv.Sesion, connection);
                // The count table holds one row per article. CantidadT is the stock on record
                // (10), and CantidadF is set to the counted amount (7).
                DataTable conteo = areas.CargarInventarioFisico(almacen);
                DataRow fila = conteo.Rows.Cast<DataRow>().Single(r => (int)r["IdArticuloStock"] == art);
                Assert.Equal(10m, (decimal)fila["CantidadT"]);
                fila["CantidadF"] = 7m;
                // The count is saved against the cut opened above. Closing with
                // ajustarInventario=true then brings stock down from 10 to 7.
                areas.GuardarInventarioFisico((System.Guid)corte["idCorte"], almacen, conteo);
            }
            finally
            {
                DataServices.CloseConnection(connection);
            }
            inv.Enviar(HttpMethod.Delete, "api/inventario/areas/cerrar-corte?idCorte=" + (string)corte["idCorte"] + "&ajustarInventario=true&idUsuario=" + inv.IdUsuario, null);

            Assert.Equal(new[] { 7m, 0m, 0m }, inv.Stock(almacen, art));
            // After the close the area has no current cut (Guid.Empty), so closing the same cut a
            // second time is expected to fail.
            Assert.Equal(System.Guid.Empty, (System.Guid)inv.Enviar(HttpMethod.Get, "api/inventario/areas/get-detail-id?itemID=" + area, null)["idCorteActual"]);
            inv.Error(HttpMethod.Delete, "api/inventario/areas/cerrar-corte?idCorte=" + (string)corte["idCorte"] + "&ajustarInventario=true&idUsuario=" + inv.IdUsuario, null);
        }

        [Fact]
        public void Paquete_CalculaSusComponentesYSeArmaConEllos()
        {
            // Component a has 10 pieces at 5 and b has 30 pieces at 2. `armado` is the article the
            // kit produces.
            int a = inv.Articulo(), b = inv.Articulo(), armado = inv.Articulo();
            inv.Entrar(inv.Almacen1, a, 10, 5);
            inv.Entrar(inv.Almacen1, b, 30, 2);
            IDbConnection connection = DataServices.OpenConnection();
            try
            {
                var paquetes = new PaqueteService(inv.Sesion, connection);
                PaqueteInfo paquete = paquetes.Update(new PaqueteInfo { Code = InventarioBase.Codigo(), IdCompany = 1, IdBranch = 1, Nombre = "Kit", IdArticuloStock = armado });
                // Each kit uses 2 pieces of a and 1 box (10 pieces) of b.
                paquetes.SaveComponente(paquete.Identity, a, 2, inv.Pieza);
                paquetes.SaveComponente(paquete.Identity, b, 1, inv.Caja);

                DataTable calculo = paquetes.CalcularComponentes(paquete.Identity, inv.Almacen1, 3);
                // For 3 kits the requirement is 6 pieces of a and 30 of b. The expected order
                // a-then-b relies on a having the smaller id because it was created first.
                Assert.Equal(new[] { 6m, 30m }, calculo.Rows.Cast<DataRow>().OrderBy(r => (int)r["IdArticuloStock"]).Select(r => (decimal)r["Requerido"]).ToArray());
                // Generating 3 kits uses up 6 of a (4 remain) and all 30 of b, and adds 3 kits at
                // a cost of 2×5 + 10×2 = 30 each.
                paquetes.Generar(paquete.Identity, inv.Almacen1, 3);

                Assert.Equal(new[] { 4m, 0m, 0m }, inv.Stock(inv.Almacen1, a));
                Assert.Equal(new[] { 0m, 0m, 0m }, inv.Stock(inv.Almacen1, b));
                Assert.Equal(new[] { 3m, 0m, 0m }, inv.Stock(inv.Almacen1, armado));
                Assert.Equal(30m, (decimal)inv.Enviar(HttpMethod.Get, "api/inventario/almacenes/stock?idAlmacen=" + inv.Almacen1 + "&idArticuloStock=" + armado, null)["costoPromedio"]);
                // One more kit needs 10 pieces of b and none are left, so the largest shortfall is
                // 10. Generating it must then throw.
                Assert.Equal(10m, paquetes.CalcularComponentes(paquete.Identity, inv.Almacen1, 1).Rows.Cast<DataRow>().Max(r => (decimal)r["Falta"]));
                Assert.Throws<Miratix.Kernel.Business.BusinessException>(() => paquetes.Generar(paquete.Identity, inv.Almacen1, 1));
            }
            finally
            {
                DataServices.CloseConnection(connection);
            }
        }

        [Fact]
        public void CodigoRepetido_YAlmacenSinArea_SeRechazan()
        {
            JObject area = inv.Guardar("api/inventario/areas/", new JObject { ["nombre"] = "Única" });
            // Create returns an empty template. Merge adds the code of the existing area, which
            // triggers the duplicate-code check.
            var otra = (JObject)inv.Enviar(HttpMethod.Get, "api/inventario/areas/create", null);
            otra.Merge(new JObject { ["code"] = area["code"], ["idCompany"] = 1, ["idBranch"] = 1, ["nombre"] = "Otra" });
            Assert.Contains("Ya existe un elemento con el mismo código.", inv.Error(HttpMethod.Post, "api/inventario/areas/update", otra));

            var almacen = (JObject)inv.Enviar(HttpMethod.Get, "api/inventario/almacenes/create", null);
            // The warehouse template is saved without an area, so the area check rejects it.
            almacen.Merge(new JObject { ["code"] = InventarioBase.Codigo(), ["idBranch"] = 1, ["nombre"] = "Sin área" });
            Assert.Contains("Debe pertenecer a un area", inv.Error(HttpMethod.Post, "api/inventario/almacenes/update", almacen));

            JObject articulo = (JObject)inv.Enviar(HttpMethod.Get, "api/inventory/articulos-stock/get-detail-id?itemID=" + inv.Articulo(), null);
            // Re-saving an existing article with identity 0 treats it as a new article that reuses
            // an existing code, and the save is rejected.
            articulo["identity"] = 0;
            Assert.Contains("El código del Artículo ya existe", inv.Error(HttpMethod.Post, "api/inventory/articulos-stock/update", articulo));
        }
    }
}
