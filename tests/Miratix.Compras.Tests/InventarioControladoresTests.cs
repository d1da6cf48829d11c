/*
 * Exercises the inventory controllers over HTTP with the shared fixture. The catalog theory fills
 * in the fields each route requires, creates the record, reads it back, finds it by keyword and by
 * a search condition, deactivates it, checks the hierarchy calls for locations, deletes it and
 * expects a read by id to fail. The document theory creates a draft with one line for a fresh
 * article, then reads and searches it. Each case creates its own records, so cases do not depend
 * on each other's data.
 */
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.Compras.Tests
{
    /// <summary>
    /// Ida y vuelta de cada catálogo, jerarquía y documento de Inventario (008) por su controlador, con los campos que el
    /// código exige llenados: catálogos alta, lectura, búsquedas, cambio de estatus y baja (la jerarquía también hijos y
    /// árbol); documentos alta con una partida, lectura y búsqueda.
    /// </summary>
    [Collection("Host")]
    public class InventarioControladoresTests
    {
        private readonly InventarioBase inv;

        public InventarioControladoresTests(MiratixHost host)
        {
            // Goes through De so the inventory setup runs once no matter how many test classes use
            // it.
            inv = InventarioBase.De(host);
        }

        /// <summary>Búsqueda con la condición columna = valor (la búsqueda del servidor da una página).</summary>
        private static JObject Condicion(string campo, string valor)
        {
            // The body holds a single condition under "conditions"; callers look for matches in
            // the "rows" of the reply.
            return new JObject { ["conditions"] = new JArray(new JObject { ["field"] = campo, ["operator"] = 0, ["value"] = valor }) };
        }

        [Theory]
        [InlineData("api/inventario/almacenes/")]
        [InlineData("api/inventario/areas/")]
        [InlineData("api/inventario/conceptos/")]
        [InlineData("api/inventario/meta-almacenes/")]
        [InlineData("api/inventario/tipos-ubicacion/")]
        [InlineData("api/inventario/unidades-medida/")]
        [InlineData("api/inventario/unidades-medida-tipo/")]
        [InlineData("api/inventory/articulos-stock/")]
        [InlineData("api/inventario/ubicaciones/")]
        public void Catalogo_IdaYVuelta(string ruta)
        {
            var campos = new JObject { ["nombre"] = "Prueba" };
            // "meta-almacenes/" also contains "almacenes/", so the second check keeps
            // meta-warehouses from getting an area.
            if (ruta.Contains("almacenes/") && !ruta.Contains("meta"))
                campos["idArea"] = inv.Area;
            // "unidades-medida-tipo/" does not contain "unidades-medida/", so only units get this;
            // the type is read from the fixture's Pieza unit.
            if (ruta.Contains("unidades-medida/"))
                campos["idUnidadMedidaTipo"] = (int)inv.Enviar(HttpMethod.Get, "api/inventario/unidades-medida/get-detail-id?itemID=" + inv.Pieza, null)["idUnidadMedidaTipo"];
            if (ruta.Contains("articulos-stock"))
                campos.Merge(new JObject { ["descripcion"] = "", ["gtin"] = "", ["origen"] = "", ["metodoValuacion"] = "N", ["idUnidadMedida"] = inv.Pieza });
            JObject info = inv.Guardar(ruta, campos);
            int id = InventarioBase.Id(info);

            // The code generated by Guardar must come back unchanged when the record is read by
            // id.
            Assert.Equal((string)info["code"], (string)inv.Enviar(HttpMethod.Get, ruta + "get-detail-id?itemID=" + id, null)["code"]);
            Assert.Contains(inv.Enviar(HttpMethod.Get, ruta + "search-keyword?idBranch=1&keyword=" + (string)info["code"], null),
                r => (int)r["id"] == id);
            Assert.Contains(inv.Enviar(HttpMethod.Post, ruta + "search?idBranch=1", Condicion("Codigo", (string)info["code"]))["rows"],
                r => (int)r["id"] == id);
            // Deactivates the record; the next read must show active as false.
            inv.Enviar(HttpMethod.Post, ruta + "change-status?itemID=" + id + "&active=false", null);
            Assert.False((bool)inv.Enviar(HttpMethod.Get, ruta + "get-detail-id?itemID=" + id, null)["active"]);
            if (ruta.Contains("ubicaciones"))
            {
                // The test expects the new location among the root nodes (idParent=0), both as a
                // direct child and in the loaded hierarchy.
                Assert.Contains(inv.Enviar(HttpMethod.Get, ruta + "children?idCompany=1&idParent=0", null), n => (int)n["identity"] == id);
                Assert.Contains(inv.Enviar(HttpMethod.Get, ruta + "load-hierarchy?idCompany=1&idParent=0", null), n => (int)n["identity"] == id);
            }
            inv.Enviar(HttpMethod.Delete, ruta + "delete?itemID=" + id, null);
            // After the delete, reading the same id must fail.
            inv.Error(HttpMethod.Get, ruta + "get-detail-id?itemID=" + id, null);
        }

        [Theory]
        [InlineData("api/inventario/entradas/")]
        [InlineData("api/inventario/salidas/")]
        [InlineData("api/inventario/traspasos-tit/")]
        [InlineData("api/inventario/transferencias-tit/")]
        public void Documento_IdaYVuelta(string ruta)
        {
            int articulo = inv.Articulo();
            // One field set serves all four document kinds; entries use the entry concept and the
            // rest the exit concept, and fields a kind does not use are sent along anyway.
            var campos = new JObject
            {
                ["idAlmacen"] = inv.Almacen1, ["idConcepto"] = ruta.Contains("entradas") ? inv.ConceptoEntrada : inv.ConceptoSalida,
                ["idAlmacenOrigen"] = inv.Almacen1, ["idAlmacenDestino"] = inv.Almacen2, ["idSucursalDestino"] = 1, ["referencia"] = "R-1"
            };
            var partida = new JObject
            {
                ["IdArticuloStock"] = articulo, ["Cantidad"] = 3, ["CantidadEnviada"] = 3, ["IdUnidadMedida"] = inv.Pieza, ["CostoUnitario"] = 5
            };
            JObject doc = inv.Documento(ruta, campos, partida);
            string id = (string)doc["identity"];

            JToken leido = inv.Enviar(HttpMethod.Get, ruta + "get-detail?documentID=" + id, null);
            // A freshly saved draft is expected to have status 1, and the search row checks the
            // same value as idStatus.
            Assert.Equal(1, (int)leido["status"]);
            Assert.Equal("R-1", (string)leido["referencia"]);
            Assert.Equal(articulo, (int)leido["details"].Single()["idArticuloStock"]);
            JToken busqueda = inv.Enviar(HttpMethod.Post, ruta + "search?idSucursal=1", Condicion("ID", id));
            Assert.Contains(busqueda["rows"], r => (string)r["id"] == id && (int)r["idStatus"] == 1);
        }
    }
}
