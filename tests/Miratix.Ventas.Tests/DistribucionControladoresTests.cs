/*
 * Runs each Distribución catalog and document controller against the shared DistribucionBase data.
 * The catalog theory saves an item with the fields its service requires, reads it back, finds it
 * by keyword and by code condition, deactivates it, checks the two hierarchical catalogs, deletes
 * it and confirms it is gone. The document theory saves a document with a client and preventa
 * route, checks status 1, finds it by ID, deletes it and expects an empty search. The last test
 * expects a segment with a repeated code to be rejected.
 */
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.Ventas.Tests
{
    /// <summary>
    /// Ida y vuelta de los catálogos, jerarquías y documentos de Distribución (007) por sus controladores, con los campos que
    /// cada servicio exige; y el código repetido.
    /// </summary>
    [Collection("Host")]
    public class DistribucionControladoresTests
    {
        /// <summary>
        /// The same instance across every test class, built once by De.
        /// </summary>
        private readonly DistribucionBase d;

        public DistribucionControladoresTests(MiratixHost host)
        {
            d = DistribucionBase.De(host);
        }

        private static JObject Condicion(string campo, string valor)
        {
            // One condition on a field with operator 0 and the given value.
            return new JObject { ["conditions"] = new JArray(new JObject { ["field"] = campo, ["operator"] = 0, ["value"] = valor }) };
        }

        /// <summary>Los campos que cada catálogo exige además de los que llena "create" (reglas de sus servicios).</summary>
        private JObject Requeridos(string catalogo)
        {
            // Merged over Guardar's template after its code, company and branch, so a case can
            // replace those.
            switch (catalogo)
            {
                case "celulas":
                case "frecuencias-visita":
                    // Both catalogs take the same square area.
                    return new JObject { ["area"] = DistribucionBase.Poligono(20.6, -103.3) };
                case "frecuencias":
                    return new JObject { ["dias"] = new JArray(new JObject { ["identity"] = 0, ["dia"] = 1, ["visita"] = true }) };
                case "clientes":
                    string codigo = DistribucionBase.Codigo();
                    // One random code for the sales client and its debtor.
                    return new JObject { ["clienteVentas"] = new JObject { ["code"] = codigo, ["nombre"] = "Cliente", ["deudor"] = new JObject { ["code"] = codigo } } };
                case "empresas":
                    JToken empresa = d.Enviar(HttpMethod.Get, "api/kernel/security/empresas/get-detail-id?itemID=1", null);
                    // Reuses kernel company 1 as the base and copies its code over the random one
                    // from Guardar.
                    return new JObject { ["empresaBase"] = empresa, ["code"] = empresa["code"] };
                case "sucursales":
                    // Creates a new kernel branch first and returns its identity as idBranch,
                    // replacing branch 1.
                    var sucursal = (JObject)d.Enviar(HttpMethod.Get, "api/kernel/security/sucursales/create", null);
                    sucursal.Merge(new JObject { ["code"] = DistribucionBase.Codigo(), ["nombre"] = "Sucursal", ["idCompany"] = 1 });
                    int id = DistribucionBase.Id(d.Enviar(HttpMethod.Post, "api/kernel/security/sucursales/update", sucursal));
                    return new JObject { ["idBranch"] = id, ["areaDistribucion"] = "" };
                case "productos":
                    return new JObject
                    {
                        ["articulo"] = new JObject
                        {
                            ["idUnidadMedida"] = d.Pieza, ["articuloStock"] = new JObject
                            {
                                ["code"] = DistribucionBase.Codigo(), ["nombre"] = "Agua", ["descripcion"] = "", ["gtin"] = "", ["origen"] = "",
                                ["idUnidadMedida"] = d.Pieza, ["metodoValuacion"] = "N"
                            }
                        }
                    };
                case "rutas-preventa":
                    return new JObject { ["tipoReparto"] = "F" };
                case "vales-tipos":
                    return new JObject { ["idTipoConteo"] = d.TipoConteo, ["nombre"] = "Vale" };
                default:
                    return new JObject { ["nombre"] = "Prueba" };
            }
        }

        [Theory]
        [InlineData("celulas")]
        [InlineData("centros")]
        [InlineData("clientes")]
        [InlineData("empresas")]
        [InlineData("est-ven")]
        [InlineData("formas-ventas")]
        [InlineData("frecuencias")]
        [InlineData("frecuencias-visita")]
        [InlineData("gamas")]
        [InlineData("gruposbeneficios")]
        [InlineData("productos")]
        [InlineData("rutas-preventa")]
        [InlineData("rutas-reparto")]
        [InlineData("segmentos")]
        [InlineData("sucursales")]
        [InlineData("tipos-capturas")]
        [InlineData("tipos-conteos")]
        [InlineData("tripulantes-tipos")]
        [InlineData("vales-tipos")]
        public void Catalogo_IdaYVuelta(string catalogo)
        {
            string ruta = "api/distribucion/" + catalogo + "/";
            JObject info = d.Guardar(ruta, Requeridos(catalogo));
            int id = DistribucionBase.Id(info);
            string codigo = (string)info["code"];

            Assert.Equal(codigo, (string)d.Enviar(HttpMethod.Get, ruta + "get-detail-id?itemID=" + id, null)["code"]);
            // The keyword search uses branch 0 and the condition search branch 1; both must return
            // the new id.
            Assert.Contains(d.Enviar(HttpMethod.Get, ruta + "search-keyword?idBranch=0&keyword=" + codigo, null), r => (int)r["id"] == id);
            Assert.Contains(d.Enviar(HttpMethod.Post, ruta + "search?idBranch=1", Condicion("Codigo", codigo))["rows"], r => (int)r["id"] == id);
            d.Enviar(HttpMethod.Post, ruta + "change-status?itemID=" + id + "&active=false", null);
            Assert.False((bool)d.Enviar(HttpMethod.Get, ruta + "get-detail-id?itemID=" + id, null)["active"]);
            // Only these two catalogs are checked as hierarchies. The check comes after
            // deactivation, so inactive items must still appear at the top level (parent 0).
            if (catalogo == "est-ven" || catalogo == "formas-ventas")
            {
                Assert.Contains(d.Enviar(HttpMethod.Get, ruta + "children?idCompany=1&idParent=0", null), n => (int)n["identity"] == id);
                Assert.Contains(d.Enviar(HttpMethod.Get, ruta + "load-hierarchy?idCompany=1&idParent=0", null), n => (int)n["identity"] == id);
            }
            d.Enviar(HttpMethod.Delete, ruta + "delete?itemID=" + id, null);
            // After the delete, the keyword search must no longer return the id.
            Assert.DoesNotContain(d.Enviar(HttpMethod.Get, ruta + "search-keyword?idBranch=0&keyword=" + codigo, null), r => (int)r["id"] == id);
        }

        [Theory]
        [InlineData("api/distribucion/cobranzas/")]
        [InlineData("api/distribucion/conteos/")]
        [InlineData("api/distribucion/pedidos/")]
        [InlineData("api/distribucion/tripulaciones/")]
        [InlineData("api/distribucion/vales/")]
        [InlineData("api/distribucion/vales-pagos/")]
        [InlineData("api/distribution/cargas-fisicas/")]
        public void Documento_IdaYVuelta(string ruta)
        {
            // Every document gets the same client and route. A voucher payment also needs a
            // voucher, so one is created first.
            var campos = new JObject { ["idCliente"] = d.Cliente, ["idRutaPreventa"] = d.RutaPreventa };
            if (ruta.Contains("vales-pagos"))
                campos["idVale"] = (string)d.Documento("api/distribucion/vales/", new JObject())["identity"];
            JObject doc = d.Documento(ruta, campos);
            string id = (string)doc["identity"];

            // A freshly saved document must read back with status 1.
            Assert.Equal(1, (int)d.Leer(ruta, id)["status"]);
            Assert.Contains(d.Enviar(HttpMethod.Post, ruta + "search?idBranch=1", Condicion("ID", id))["rows"], r => (string)r["id"] == id);
            d.Enviar(HttpMethod.Delete, ruta + "delete?documentID=" + id, null);
            // After the delete, the same ID search must return no rows.
            Assert.Empty(d.Enviar(HttpMethod.Post, ruta + "search?idBranch=1", Condicion("ID", id))["rows"]);
        }

        [Fact]
        public void CodigoRepetido_NoSeGuarda()
        {
            JObject segmento = d.Guardar("api/distribucion/segmentos/", new JObject { ["nombre"] = "Detalle" });
            // The second segment starts from a blank template but takes the first one's code.
            var otro = (JObject)d.Enviar(HttpMethod.Get, "api/distribucion/segmentos/create", null);
            otro.Merge(new JObject { ["code"] = segmento["code"], ["nombre"] = "Otro", ["idCompany"] = 1, ["idBranch"] = 1 });

            Assert.Contains("Ya existe un elemento con el mismo código.", d.Error(HttpMethod.Post, "api/distribucion/segmentos/update", otro));
        }
    }
}
