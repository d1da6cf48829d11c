/*
 * Integration tests that drive the purchasing API over HTTP through the shared ComprasBase helper
 * and check either the returned JSON or the error text of a rejected request. Each test builds its
 * own data (zones, budgets, orders, supplier costs, departments, suppliers) before acting on it.
 * Two private helpers go straight to the database: one inserts taxes, and one reads the job queue
 * to see whether a background job has finished. Both helpers open a connection through
 * DataServices and close it in a finally block. The Host collection hands the same MiratixHost to
 * every test class in it, and xUnit does not run tests from the same collection in parallel.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Miratix.Data;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.Compras.Tests
{
    /// <summary>
    /// Reglas de la base de compras: errores que revisa el código, presupuesto rebasado, restricción de costo de la zona,
    /// listas por usuario, informe de la orden y trabajo de la cola del portal de proveedores.
    /// </summary>
    [Collection("Host")]
    public class ComprasReglasTests
    {
        /// <summary>
        /// Built from the shared host in the constructor; xUnit creates a new class instance for
        /// each test, so every test gets its own helper.
        /// </summary>
        private readonly ComprasBase b;

        public ComprasReglasTests(MiratixHost host)
        {
            b = ComprasBase.De(host);
        }

        /// <summary>
        /// Checks three validation messages: a repeated zone code, a central with no purchasing
        /// zone, and a second budget for the same department and period.
        /// </summary>
        [Fact]
        public void Errores_CodigoRepetidoCampoRequeridoYPresupuestoDelPeriodo()
        {
            JObject zona = b.Guardar("api/compras/zonas-compra/", new JObject { ["nombre"] = "Zona sur" });
            // The new zone payload carries only the code of the zone just saved, so the
            // duplicate-code check is the one that fires.
            Assert.Contains("Ya existe un elemento con el mismo código.",
                b.Error(HttpMethod.Post, "api/compras/zonas-compra/update", b.Nuevo("api/compras/zonas-compra/", new JObject { ["code"] = zona["code"] })));
            // The payload sets a name and a cash box but no zone, which triggers the
            // required-field message.
            Assert.Contains("La zona de compra no puede estar vacia.",
                b.Error(HttpMethod.Post, "api/compras/centrales/update", b.Nuevo("api/compras/centrales/", new JObject { ["nombre"] = "Sin zona", ["idCaja"] = 1 })));

            // ComprasBase.Codigo() supplies the period, and details is an empty array, so the
            // budget has no lines.
            JObject presupuesto = b.Nuevo("api/compras/presupuestos/", new JObject
            {
                ["idDepartamento"] = b.Departamento, ["idPeriodo"] = ComprasBase.Codigo(), ["fechaPeriodo"] = DateTime.Today, ["details"] = new JArray()
            });
            // The first submission must succeed; the same object is then sent again and must fail
            // as a duplicate of department plus period.
            b.Enviar(HttpMethod.Post, "api/compras/presupuestos/update", presupuesto);
            Assert.Contains("El presupuesto del departamento y periodo ya existen.",
                b.Error(HttpMethod.Post, "api/compras/presupuestos/update", presupuesto));
        }

        [Fact]
        public void Orden_NoApartaMasDelPresupuestoDisponible()
        {
            // Traced: the budget has 100 available, and the order line is 1 × 150 = 150, which
            // exceeds it.
            string presupuesto = b.Presupuesto(100);
            JObject orden = b.Documento("api/compras/ordenes/", new JObject
            {
                ["idProveedor"] = b.Proveedor, ["idDepartamento"] = b.Departamento, ["idDivisa"] = b.Divisa, ["tipoCambio"] = 1
            }, new JObject
            {
                ["ID"] = 0, ["IdServicio"] = b.Servicio, ["Cantidad"] = 1, ["CostoUnitario"] = 150, ["IdDepartamento"] = b.Departamento,
                ["IdPresupuesto"] = presupuesto, ["IdCategoriaPresupuestal"] = b.Categoria
            });
            // Moving the order to workflow step 1 is the step that tries to reserve budget, and
            // that is where the rejection appears.
            Assert.Contains("Se esta intentado rebasar el presupuesto disponible",
                b.Error(HttpMethod.Post, "api/compras/ordenes/next-step?documentID=" + orden["identity"] + "&idWorkflowStep=1", new JObject()));
            // After the rejection the reserved amount is still 0, so the failed step must not
            // leave a partial reservation behind.
            Assert.Equal(0m, (decimal)b.Enviar(HttpMethod.Get, "api/compras/presupuestos/get-detail?documentID=" + presupuesto, null)["montoApartado"]);
        }

        [Fact]
        public void RestriccionNoAumentar_RechazaSubirElCostoDelProveedor()
        {
            // The zone starts with restriction id 0; the NO_AUMENTAR restriction is applied
            // afterward by reading the zone detail and posting it back.
            int zona = ComprasBase.Id(b.Guardar("api/compras/zonas-compra/", new JObject { ["nombre"] = "Zona con restricción", ["idRestriccionCosto"] = 0 }));
            var restricciones = (JArray)b.Enviar(HttpMethod.Get, "api/compras/zonas-compra/load-resticciones-costos", null);
            JObject z = (JObject)b.Enviar(HttpMethod.Get, "api/compras/zonas-compra/get-detail-id?itemID=" + zona, null);
            // Single throws unless exactly one restriction has the code NO_AUMENTAR.
            z["idRestriccionCosto"] = restricciones.Single(r => (string)r["codigo"] == "NO_AUMENTAR")["idRestriccionCosto"];
            b.Enviar(HttpMethod.Post, "api/compras/zonas-compra/update", z);
            var costo = new JObject
            {
                ["idProveedorServicio"] = 0, ["idProveedor"] = b.Proveedor, ["idZonaCompra"] = zona, ["idServicio"] = b.Servicio, ["idDivisa"] = b.Divisa, ["costo"] = 100
            };
            // The first save uses id 0; the later saves take the id returned by the search, so
            // they edit that same row.
            b.Enviar(HttpMethod.Post, "api/compras/proveedores/update-proveedor-servicio", costo);
            // The search sends an empty condition list, and Single expects exactly one row because
            // the zone was created in this test.
            JObject guardado = (JObject)b.Enviar(HttpMethod.Post, "api/compras/proveedores/search-proveedor-servicio-by-zona?idZonaCompra=" + zona + "&idBranch=1",
                new JObject { ["conditions"] = new JArray() })["rows"].Single();
            costo["idProveedorServicio"] = guardado["id"];
            costo["costo"] = 120;
            // Raising the cost from 100 to 120 breaks the restriction, but lowering it to 90 below
            // is accepted.
            Assert.Contains("No se permite cambiar el costo", b.Error(HttpMethod.Post, "api/compras/proveedores/update-proveedor-servicio", costo));
            costo["costo"] = 90;
            b.Enviar(HttpMethod.Post, "api/compras/proveedores/update-proveedor-servicio", costo);
            // Reading the row back confirms that 90 was stored and the rejected 120 was not.
            Assert.Equal(90m, (decimal)b.Enviar(HttpMethod.Get, "api/compras/proveedores/get-detail-proveedor-servicio?idProveedorServicio=" + guardado["id"], null)["costo"]);
        }

        /// <summary>La búsqueda de los servicios del proveedor toma las condiciones de la petición.</summary>
        [Fact]
        public void ServiciosDelProveedor_LaBusquedaTomaSusCondiciones()
        {
            var condicion = new JObject { ["field"] = "Nombre", ["operator"] = "=", ["value"] = "Servicio que no da", ["valueType"] = "string" };
            JToken resultado = b.Enviar(HttpMethod.Post, "api/compras/servicios/search-servicio-proveedor?idProveedor=" + b.Proveedor + "&idBranch=1",
                new JObject { ["conditions"] = new JArray(condicion) });
            // Both rows and totalRows are checked, so the total count must also respect the
            // condition.
            Assert.Empty(resultado["rows"]);
            Assert.Equal(0, (int)resultado["totalRows"]);
        }

        /// <summary>
        /// El costo neto del proveedor resta los impuestos retenidos del artículo: costo 100 con IVA trasladado de 16 % e ISR
        /// retenido de 10 % da 106, y cada impuesto conserva su tipo de aplicación.
        /// </summary>
        [Fact]
        public void CostoProveedor_RestaLosImpuestosRetenidos()
        {
            // Each tax is inserted directly with its own id; IVA is then linked as transferred (T)
            // and ISR as withheld (R).
            int iva = Impuesto("IVA"), isr = Impuesto("ISR");
            int articulo = ComprasBase.Id(b.Guardar("api/compras/articulos/", new JObject
            {
                ["nombre"] = "Tornillo con retención",
                ["articuloStock"] = new JObject { ["nombre"] = "Tornillo con retención", ["descripcion"] = "", ["gtin"] = "", ["idUnidadMedida"] = b.Pieza, ["metodoValuacion"] = "N" },
                ["impuestos"] = new JArray(
                    new JObject { ["idImpuesto"] = iva, ["tipoAplicacion"] = "T", ["tasaOCuota"] = 0.16m, ["state"] = "ADDED" },
                    new JObject { ["idImpuesto"] = isr, ["tipoAplicacion"] = "R", ["tasaOCuota"] = 0.10m, ["state"] = "ADDED" })
            }));
            // The supplier row is saved with an empty tax list, so the two taxes checked below
            // come from the article saved above.
            b.Enviar(HttpMethod.Post, "api/compras/proveedores/update-proveedor-articulo", new JObject
            {
                ["idProveedorArticulo"] = 0, ["idProveedor"] = b.Proveedor, ["idZonaCompra"] = b.Zona, ["idArticulo"] = articulo, ["idDivisa"] = b.Divisa,
                ["costo"] = 100, ["idUnidadMedida"] = b.Pieza, ["predeterminado"] = true, ["articulo"] = new JObject { ["impuestos"] = new JArray() }
            });

            JToken costo = b.Enviar(HttpMethod.Get, "api/compras/articulos/costo-proveedor?idArticulo=" + articulo + "&idUnidadMedida=" + b.Pieza
                + "&idProveedor=" + b.Proveedor + "&idEmpresa=1", null);
            // Sorting the application types makes the comparison independent of the order the API
            // returns them in.
            Assert.Equal(new[] { "R", "T" }, costo["impuestos"].Select(i => (string)i["tipoAplicacion"]).OrderBy(t => t));
            // Traced: 100 × 0.16 = 16 transferred, 100 × 0.10 = 10 withheld, and 100 + 16 − 10 =
            // 106 net.
            Assert.Equal(16m, (decimal)costo["totalImpuestosTrasladados"]);
            Assert.Equal(10m, (decimal)costo["totalImpuestosRetenidos"]);
            Assert.Equal(106m, (decimal)costo["costoNeto"]);
        }

        /// <summary>
        /// Impuesto de tasa dado de alta en la base con identidad propia y alta: FensaLinTests inserta a mano el impuesto 2,
        /// así que un alta por la API, que toma la identidad de la secuencia de la tabla, chocaría con él según el orden de
        /// las pruebas.
        /// </summary>
        private static int Impuesto(string nombre)
        {
            // Random.Next excludes its upper bound, so ids fall between 800000 and 899999.
            int id = new Random().Next(800000, 900000);
            IDbConnection conexion = DataServices.OpenConnection();
            try
            {
                // Company, branch and the factor 'T' are fixed; only the id, code and name vary.
                var sentencia = new SentenceSQL("INSERT INTO Accounting.Impuestos (IdImpuesto, Codigo, IdEmpresa, IdSucursal, Nombre, Factor) "
                    + "VALUES (@Id, @Codigo, 1, 1, @Nombre, 'T')", conexion);
                sentencia.Parameters.Add("@Id", DbType.Int32).Value = id;
                sentencia.Parameters.Add("@Codigo", DbType.String).Value = ComprasBase.Codigo();
                sentencia.Parameters.Add("@Nombre", DbType.String).Value = nombre;
                sentencia.Execute();
                // The returned id is used as idImpuesto in the article's tax list.
                return id;
            }
            finally
            {
                DataServices.CloseConnection(conexion);
            }
        }

        [Fact]
        public void ListasPorUsuario_SiguenLosAccesos()
        {
            // A new department starts with no members, so the current user should not see it in
            // the list.
            int depto = ComprasBase.Id(b.Guardar("api/compras/departamentos/", new JObject { ["nombre"] = "Compras", ["tipoPresupuesto"] = "N" }));
            // The lambda sends the request again on every call, so each assertion sees the current
            // membership.
            Func<bool> visible = () => b.Enviar(HttpMethod.Get, "api/compras/departamentos/load-list?IdSucursal=1", null).Any(d => (int)d["idDepartamento"] == depto);
            Assert.False(visible());
            // Adds the test user and user 1; the members endpoint must then report both of them.
            b.Enviar(HttpMethod.Post, "api/compras/departamentos/add-members?IdDepartamento=" + depto, new JArray(new JObject { ["ID"] = b.IdUsuario }, new JObject { ["ID"] = 1 }));
            Assert.True(visible());
            Assert.Equal(2, ((JArray)b.Enviar(HttpMethod.Get, "api/compras/departamentos/members?IdDepartamento=" + depto, null)).Count);
            // Removing only the test user hides the department from that user again.
            b.Enviar(HttpMethod.Delete, "api/compras/departamentos/remove-member?IdDepartamento=" + depto + "&IdUser=" + b.IdUsuario, null);
            Assert.False(visible());
            // The test user has access to b.Zona while user 1 does not, so zone access is checked
            // per user.
            Assert.True((bool)b.Enviar(HttpMethod.Get, "api/compras/zonas-compra/has-access?idUsuario=" + b.IdUsuario + "&idZonaCompra=" + b.Zona, null));
            Assert.False((bool)b.Enviar(HttpMethod.Get, "api/compras/zonas-compra/has-access?idUsuario=1&idZonaCompra=" + b.Zona, null));
        }

        [Fact]
        public void PdfDeLaOrden_LlevaSusRenglones()
        {
            // Registers a report format, makes it company 1's order format, creates a 3 × 150
            // order, and checks the PDF generated from it.
            JObject formato = b.Nuevo("api/kernel/general/formatos/", new JObject { ["nombre"] = "Orden de compra" });
            // The file content is sent as base64 of the UTF-8 bytes of a minimal report
            // definition.
            formato["archivo"]["content"] = Convert.ToBase64String(Encoding.UTF8.GetBytes("<Report/>"));
            formato["archivo"]["extension"] = "rdlc";
            formato["archivo"]["contentType"] = "rdlc";
            formato["archivo"]["originalFileName"] = "orden.rdlc";
            int idFormato = ComprasBase.Id(b.Enviar(HttpMethod.Post, "api/kernel/general/formatos/update", formato));
            var empresa = (JObject)b.Enviar(HttpMethod.Get, "api/compras/empresas/get-detail-id?itemID=1", null);
            empresa["idFormatoOrden"] = idFormato;
            // The test changes company 1's order format through the API.
            b.Enviar(HttpMethod.Post, "api/compras/empresas/update", empresa);
            JObject orden = b.Documento("api/compras/ordenes/", new JObject { ["idProveedor"] = b.Proveedor, ["idDivisa"] = b.Divisa },
                new JObject { ["ID"] = 0, ["IdServicio"] = b.Servicio, ["Cantidad"] = 3, ["CostoUnitario"] = 150 });

            JToken pdf = b.Enviar(HttpMethod.Get, "api/compras/ordenes/pdf-orden?idOrden=" + orden["identity"], null);
            // The returned uri may contain backslashes; they are replaced so it can be used as a
            // path under file-server, and .Result waits for the download.
            string texto = b.Client.GetStringAsync("file-server/" + ((string)pdf["uri"]).Replace('\\', '/')).Result;
            // Every PDF file starts with the "%PDF" header.
            Assert.StartsWith("%PDF", texto);
            Assert.Contains("Servicio de mantenimiento", texto);
            Assert.Contains(b.Rfc, texto);
        }

        [Fact]
        public void EnviarRegistro_EncolaLaConfirmacionDelPortalYSeCompleta()
        {
            // The "N" format gives 32 hex digits with no hyphens; the first 9, in upper case, make
            // the supplier code unique.
            int proveedor = b.ProveedorPorBase("PRT" + Guid.NewGuid().ToString("N").Substring(0, 9).ToUpper(), "Proveedor del portal", "portal@proveedor.mx");
            b.Enviar(HttpMethod.Get, "api/compras/proveedores/enviar-registro?idProveedor=" + proveedor, null);
            // The job reference is today's date as eight digits, a hyphen, and the supplier id.
            string referencia = DateTime.Today.ToString("yyyyMMdd") + "-" + proveedor;
            Stopwatch reloj = Stopwatch.StartNew();
            // Polls every 500 ms and fails the test if the job has not completed after 60 seconds.
            while (!Completado(referencia))
            {
                Assert.True(reloj.Elapsed < TimeSpan.FromSeconds(60), "El trabajo PURCHASING_PORTAL_CONFIRM " + referencia + " no se completó");
                Thread.Sleep(500);
            }
            // A second supplier with an empty email must be refused instead of queued.
            Assert.Contains("no tiene asignado un correo", b.Error(HttpMethod.Get, "api/compras/proveedores/enviar-registro?idProveedor="
                + b.ProveedorPorBase("PRS" + Guid.NewGuid().ToString("N").Substring(0, 9).ToUpper(), "Sin correo", ""), null));
        }

        /// <summary>
        /// Reads the Completado flag of the PURCHASING_PORTAL_CONFIRM job that has this reference.
        /// </summary>
        private static bool Completado(string referencia)
        {
            IDbConnection conexion = DataServices.OpenConnection();
            try
            {
                var sentencia = new SentenceSQL("SELECT q.Completado FROM dbo.JobQueue q JOIN dbo.JobOrigenes o ON o.IdJobOrigen = q.IdJobOrigen "
                    + "WHERE o.Codigo = 'PURCHASING_PORTAL_CONFIRM' AND q.Referencia = @Referencia", conexion);
                sentencia.Parameters.Add("@Referencia", DbType.String).Value = referencia;
                object completado = sentencia.GetScalar();
                // No row yet gives null, which is not a bool, so the result stays false and the
                // polling loop keeps waiting until the job is queued and marked done.
                return completado is bool listo && listo;
            }
            finally
            {
                DataServices.CloseConnection(conexion);
            }
        }
    }
}
