/*
 * Round-trips each purchasing catalog and document route through `b`, one Theory case per route.
 * `Campos` supplies the fields each route needs and creates any dependent record on the spot.
 * Catalogs are saved, read by id, found by keyword and by a search with no conditions, deactivated
 * and deleted. Documents are saved, read back, found in a search with their initial status and,
 * except invoices, deleted.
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
    /// Ida y vuelta estándar de los catálogos y documentos de api/compras (los campos que cada servicio exige, llenos):
    /// alta, lectura, búsquedas, cambio de estatus y baja. Fuera quedan proveedores y tipos de operación, que al guardar
    /// escriben también su beneficiario y su tipo de operación de Tesorería (012).
    /// </summary>
    [Collection("Host")]
    public class ComprasControladoresTests
    {
        private readonly ComprasBase b;

        public ComprasControladoresTests(MiratixHost host)
        {
            b = ComprasBase.De(host);
        }

        /// <summary>
        /// Routes with no case here get only a "nombre". The "gastos" and "notas" cases save a new
        /// expense type or invoice on every call.
        /// </summary>
        private JObject Campos(string ruta)
        {
            switch (ruta)
            {
                case "centrales": return new JObject { ["nombre"] = "Central", ["idZonaCompra"] = b.Zona, ["idCaja"] = 1 };
                case "centros-recepcion": return new JObject { ["nombre"] = "Patio", ["idAlmacen"] = b.Almacen };
                case "centros-costo": return new JObject { ["nombre"] = "Ventas", ["idSegmentoNegocio"] = b.Segmento };
                case "departamentos": return new JObject { ["nombre"] = "Almacén", ["tipoPresupuesto"] = "N" };
                case "articulos":
                    return new JObject
                    {
                        ["nombre"] = "Arandela",
                        ["articuloStock"] = new JObject { ["nombre"] = "Arandela", ["descripcion"] = "", ["gtin"] = "", ["idUnidadMedida"] = b.Pieza, ["metodoValuacion"] = "N" }
                    };
                case "gastos": return new JObject { ["idGastoTipo"] = ComprasBase.Id(b.Guardar("api/compras/gastos-tipos/", new JObject { ["nombre"] = "Viáticos" })) };
                case "grupo-requisiciones": return new JObject { ["fechaPresupuesto"] = DateTime.Today, ["descripcion"] = "Grupo" };
                case "presupuestos":
                    // ComprasBase.Codigo() gives each call its own period id.
                    return new JObject { ["idDepartamento"] = b.Departamento, ["idPeriodo"] = ComprasBase.Codigo(), ["fechaPeriodo"] = DateTime.Today };
                case "notas":
                    return new JObject { ["idProveedor"] = b.Proveedor, ["idComprobante"] = (string)b.Comprobante(b.Rfc, 10)["identity"] };
                default: return new JObject { ["nombre"] = "Prueba " + ruta };
            }
        }

        [Theory]
        [InlineData("zonas-compra"), InlineData("centrales"), InlineData("centros-costo"), InlineData("centros-recepcion"), InlineData("departamentos")]
        [InlineData("categorias-presupuestales"), InlineData("articulos"), InlineData("servicios"), InlineData("proveedores-tipos")]
        [InlineData("gastos-tipos"), InlineData("tipos-requisicion"), InlineData("empresas"), InlineData("sucursales")]
        public void Catalogo_IdaYVuelta(string ruta)
        {
            string r = "api/compras/" + ruta + "/";
            // La configuración de compras de una empresa se hace sobre la empresa que ya existe (la 1 de la semilla)
            JObject guardado = ruta != "empresas" ? b.Guardar(r, Campos(ruta)) : (JObject)b.Enviar(HttpMethod.Post, r + "update",
                b.Enviar(HttpMethod.Get, r + "get-detail-id?itemID=1", null));
            // `id` and `codigo` come from the saved record and drive every lookup that follows.
            int id = ComprasBase.Id(guardado);
            string codigo = (string)guardado["code"];
            Assert.Equal(codigo, (string)b.Enviar(HttpMethod.Get, r + "get-detail-id?itemID=" + id, null)["code"]);
            // The keyword search by the saved code must include the saved id.
            Assert.Contains(b.Enviar(HttpMethod.Get, r + "search-keyword?idBranch=1&keyword=" + codigo, null), f => (int)f["id"] == id);
            Assert.Contains(b.Enviar(HttpMethod.Post, r + "search?idBranch=1", new JObject { ["conditions"] = new JArray() })["rows"], f => (int)f["id"] == id);
            // After deactivation, the record must still be readable, with active = false.
            b.Enviar(HttpMethod.Post, r + "change-status?itemID=" + id + "&active=false", null);
            Assert.False((bool)b.Enviar(HttpMethod.Get, r + "get-detail-id?itemID=" + id, null)["active"]);
            b.Enviar(HttpMethod.Delete, r + "delete?itemID=" + id, null);
            // After deletion the lookup must fail, except for empresas and sucursales, where it is
            // not checked.
            if (ruta != "empresas" && ruta != "sucursales")
                b.Error(HttpMethod.Get, r + "get-detail-id?itemID=" + id, null);
        }

        [Theory]
        [InlineData("requisiciones"), InlineData("grupo-requisiciones"), InlineData("ordenes"), InlineData("recepciones")]
        [InlineData("recepciones-sin-o-c"), InlineData("adelantos"), InlineData("presupuestos"), InlineData("costos-presupuestos")]
        [InlineData("gastos"), InlineData("notas"), InlineData("comprobantes")]
        public void Documento_IdaYVuelta(string ruta)
        {
            string r = "api/compras/" + ruta + "/";
            // Invoices come from b.Comprobante for an amount of 5; every other route goes through
            // b.Documento with Campos.
            JObject doc = ruta == "comprobantes" ? b.Comprobante(b.Rfc, 5) : b.Documento(r, Campos(ruta));
            string id = (string)doc["identity"];
            // Document identities are 18-character strings.
            Assert.Equal(18, id.Length);
            Assert.Equal(id, (string)b.Enviar(HttpMethod.Get, r + "get-detail?documentID=" + id, null)["identity"]);
            JToken fila = b.Enviar(HttpMethod.Post, r + "search?idSucursal=1", new JObject { ["conditions"] = new JArray() })["rows"]
                .Single(f => (string)f["id"] == id);
            // New documents list as "Borrador" and invoices as "Activo".
            Assert.Equal(ruta == "comprobantes" ? "Activo" : "Borrador", (string)fila["estatus"]);
            // Invoices are left in place; every other document is deleted and must then fail to
            // load.
            if (ruta != "comprobantes")
            {
                b.Enviar(HttpMethod.Delete, r + "delete?documentID=" + id, null);
                b.Error(HttpMethod.Get, r + "get-detail?documentID=" + id, null);
            }
        }
    }
}
