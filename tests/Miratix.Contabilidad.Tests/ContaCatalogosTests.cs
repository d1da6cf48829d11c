/*
 * Runs the standard lifecycle of the accounting catalogs and documents through the shared host,
 * plus two error messages the host returns. Each catalog route goes through the same steps: fetch
 * the create template, save it with a unique code, read it back, find it by keyword and by search,
 * deactivate it, check the hierarchy endpoints where they apply, delete it, and confirm it is
 * gone. Document routes take a shorter path: save, read, search, delete. Every call goes through
 * ContaApi, which fails the test on any non-success answer, except Error, which requires one.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.Contabilidad.Tests
{
    /// <summary>
    /// Viaje estándar de los catálogos, jerarquías y documentos de contabilidad general (004) por el host, y los errores
    /// que revisa el código.
    /// </summary>
    [Collection("Host")]
    public class ContaCatalogosTests
    {
        private readonly ContaApi api;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own logged-in client
        /// from host.Entrar().
        /// </summary>
        public ContaCatalogosTests(MiratixHost host) { api = new ContaApi(host.Entrar()); }

        /// <summary>
        /// The boolean marks routes that also have the children and load-hierarchy endpoints; for
        /// the other routes those two checks are skipped.
        /// </summary>
        [Theory]
        [InlineData("api/contabilidad/categorias-articulos", false)]
        [InlineData("api/contabilidad/categorias-unidades-medida", false)]
        [InlineData("api/contabilidad/cuentas-bancarias", false)]
        [InlineData("api/contabilidad/datasets", false)]
        [InlineData("api/contabilidad/divisas", false)]
        [InlineData("api/contabilidad/ejercicios-tipos", false)]
        [InlineData("api/contabilidad/esquemas", false)]
        [InlineData("api/contabilidad/formas-pago", false)]
        [InlineData("api/contabilidad/impuestos", false)]
        [InlineData("api/contabilidad/jornadas", false)]
        [InlineData("api/contabilidad/mapas-distribuciones", false)]
        [InlineData("api/contabilidad/metodospago", false)]
        [InlineData("api/contabilidad/notas-conceptos", false)]
        [InlineData("api/contabilidad/periodos-pagos", false)]
        [InlineData("api/contabilidad/retenciones", false)]
        [InlineData("api/contabilidad/riesgos-puestos", false)]
        [InlineData("api/contabilidad/segmentosnegocio", false)]
        [InlineData("api/contabilidad/tipos-contratos", false)]
        [InlineData("api/contabilidad/tipos-regimenes", false)]
        [InlineData("api/accounting/poliza-perfil", false)]
        [InlineData("api/contabilidad/cuentas", true)]
        [InlineData("api/contabilidad/flujo", true)]
        public void Catalogo_ViajeEstandar(string ruta, bool jerarquia)
        {
            // Codigo("T") appends eight hex characters of a new GUID, for example "T3f9a1c02", so
            // reruns against the same database do not collide on the code.
            string codigo = ContaApi.Codigo("T");
            // Starting from the host's create template keeps every field not set here at the
            // host's default.
            var item = (JObject)api.Get(ruta + "/create");
            item["code"] = codigo; item["nombre"] = "Prueba " + codigo; item["idCompany"] = 1; item["idBranch"] = 1;
            // For notas-conceptos only, an article category is saved first and its identity is
            // placed in idCategoriaArticulo before the item is saved.
            if (ruta.EndsWith("notas-conceptos"))
                item["idCategoriaArticulo"] = (int)api.Post("api/contabilidad/categorias-articulos/update",
                    new JObject { ["code"] = ContaApi.Codigo("CA"), ["nombre"] = "Categoría", ["idCompany"] = 1 })["identity"];

            int id = (int)api.Post(ruta + "/update", item)["identity"];
            Assert.Equal(codigo, (string)api.Get(ruta + "/get-detail-id?itemID=" + id)["code"]);
            // Rows are matched by id, because the keyword search can also return other rows.
            Assert.Contains(api.Get(ruta + "/search-keyword?idBranch=1&keyword=" + codigo), r => (int)r["id"] == id);
            // An empty conditions array applies no filter, so the only check is that totalRows is
            // positive.
            Assert.True((int)api.Post(ruta + "/search?idBranch=1", new JObject { ["conditions"] = new JArray() })["totalRows"] > 0);
            // The item is deactivated but not deleted, so get-detail-id still finds it and reports
            // active as false.
            api.Post(ruta + "/change-status?itemID=" + id + "&active=false");
            Assert.False((bool)api.Get(ruta + "/get-detail-id?itemID=" + id)["active"]);
            if (jerarquia)
            {
                // idParent=0 asks for the root level; the new item is expected among those nodes
                // whether or not it is active.
                Assert.Contains(api.Get(ruta + "/children?idCompany=1&idParent=0"), n => (int)n["identity"] == id);
                Assert.Contains(api.Get(ruta + "/load-hierarchy?idCompany=1&idParent=0"), n => (int)n["identity"] == id);
            }
            api.Delete(ruta + "/delete?itemID=" + id);
            // The item was deleted after being deactivated, and the keyword search must no longer
            // return its id.
            Assert.DoesNotContain(api.Get(ruta + "/search-keyword?idBranch=1&keyword=" + codigo), r => (int)r["id"] == id);
        }

        [Theory]
        [InlineData("api/contabilidad/fichas")]
        [InlineData("api/contabilidad/notas")]
        [InlineData("api/contabilidad/ejercicios")]
        public void Documento_ViajeEstandar(string ruta)
        {
            // The same fields are written for all three document routes, including the name and
            // date range.
            var doc = (JObject)api.Get(ruta + "/create");
            doc["idSucursal"] = 1; doc["observaciones"] = "Prueba"; doc["nombre"] = "Ejercicio de prueba";
            // Random.Shared.Next(5000) yields 0 to 4999, so the year falls between 3000 and 7999
            // and stays clear of real years and of other runs.
            int anio = 3000 + System.Random.Shared.Next(5000);
            doc["fechaIni"] = anio + "-01-01T00:00:00Z"; doc["fechaFin"] = anio + "-12-31T00:00:00Z";

            // Document identities are strings, unlike the integer ids of the catalogs.
            string id = (string)api.Post(ruta + "/update", doc)["identity"];
            Assert.Equal(id, (string)api.Get(ruta + "/get-detail?documentID=" + id)["identity"]);
            Assert.Contains(api.Post(ruta + "/search?idSucursal=1", new JObject { ["conditions"] = new JArray() })["rows"], r => (string)r["id"] == id);
            // The delete endpoint answers with a JSON true in its body.
            Assert.Equal(true, (bool)api.Delete(ruta + "/delete?documentID=" + id));
        }

        [Fact]
        public void Catalogo_CodigoRepetido_DaElMensajeDeLlaveUnica()
        {
            // The same object is posted twice with the same code. The first post must succeed,
            // because Post asserts success.
            var banco = new JObject { ["code"] = ContaApi.Codigo("D"), ["nombre"] = "Divisa", ["idCompany"] = 1, ["idBranch"] = 1 };
            api.Post("api/contabilidad/divisas/update", banco);

            // Error asserts that the second post fails and returns the response text, which must
            // contain the unique-key message.
            Assert.Contains("Ya existe un elemento con el mismo código", api.Error("api/contabilidad/divisas/update", banco));
        }

        [Fact]
        public void Empresa_SinNombre_EsRechazada()
        {
            // Company 1 is read as it is. Only empresaBase.nombre is blanked, so the empty name is
            // the cause of the rejection.
            var empresa = (JObject)api.Get("api/contabilidad/empresas/get-detail-id?itemID=1");
            empresa["empresaBase"]["nombre"] = "";

            Assert.Contains("El nombre de la empresa es un campo requerido", api.Error("api/contabilidad/empresas/update", empresa));
        }
    }
}
