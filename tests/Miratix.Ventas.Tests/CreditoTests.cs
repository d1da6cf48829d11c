/*
 * Drives the credit module end to end through the web host's HTTP API. Direct SQL is used only
 * where the tests insert rows themselves (job schedule links, job queue entries, a pedidos row,
 * fixed catalog keys, a global temporary table) or read stored amounts back. Every call blocks on
 * one HttpClient per test instance: Leer and Enviar fail the test on any non-success status, while
 * Post returns the raw response for cases meant to fail. Catalogs and documents start from the
 * server's own create template, get the test's fields merged in and are posted to update, and
 * workflow steps are looked up by tag. Setup helpers such as Cartera, Facturacion and
 * CobranzaFacturada chain these calls so each test starts from a deudor, an open caja and, when
 * needed, invoicing data for company 1.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.Ventas.Tests
{
    /// <summary>
    /// Crédito (005) por la API de Miratix.Web: catálogos y documentos de api/credito, la cuenta por cobrar que se
    /// aplica y se cobra hasta quedar en cero, y los trabajos de la cola de la parte.
    /// </summary>
    [Collection("Host")]
    public class CreditoTests : IDisposable
    {
        /// <summary>
        /// Route prefix for every credit endpoint; it is relative, so it resolves against the
        /// client's base address.
        /// </summary>
        private const string Credito = "api/credito/";
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own client from the shared
        /// host fixture, and Dispose releases it.
        /// </summary>
        private readonly HttpClient client;

        /// <summary>La cola se revisa cada 2 s en las pruebas (Program.cs lee "Cola:IntervaloSegundos" al arrancar).</summary>
        [ModuleInitializer]
        internal static void IntervaloDeLaCola()
        {
            // A module initializer runs when the test assembly loads, before any test asks the
            // fixture to start the host. A value already set in the environment wins. The double
            // underscore is the .NET configuration convention for the ':' separator.
            if (Environment.GetEnvironmentVariable("Cola__IntervaloSegundos") == null)
                Environment.SetEnvironmentVariable("Cola__IntervaloSegundos", "2");
        }

        /// <summary>
        /// The "Host" collection makes xUnit inject one shared MiratixHost and run these tests one
        /// after another rather than in parallel.
        /// </summary>
        public CreditoTests(MiratixHost host)
        {
            client = host.Entrar();
        }

        /// <summary>
        /// Only the client is owned here; the host belongs to the collection fixture and outlives
        /// this instance.
        /// </summary>
        public void Dispose()
        {
            client.Dispose();
        }

        /// <summary>
        /// Builds codes that do not repeat across runs, because a repeated code is rejected (see
        /// Credito_CobranzaSinCorteAbiertoYCodigoRepetidoSeRechazan).
        /// </summary>
        private static string Codigo(string prefijo)
        {
            // "N" formats the Guid as 32 hex digits without hyphens, and the first 8 are kept.
            // Codigo("C") gives something like "C3f9a2b1c": the prefix plus 8 characters.
            return prefijo + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// GET that blocks on .Result and fails the test with the route and response body whenever
        /// the status is not a success.
        /// </summary>
        private JToken Leer(string ruta)
        {
            HttpResponseMessage r = client.GetAsync(ruta).Result;
            string cuerpo = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, ruta + ": " + cuerpo);
            // An empty body comes back as null rather than being parsed, so endpoints that answer
            // with nothing, such as cajas/abrir, still pass.
            return cuerpo == string.Empty ? null : JToken.Parse(cuerpo);
        }

        /// <summary>
        /// POST without an assertion, used where a test expects a failure or wants the raw text. A
        /// null body is sent as "{}".
        /// </summary>
        private HttpResponseMessage Post(string ruta, JToken cuerpo)
        {
            return client.PostAsync(ruta, new StringContent(cuerpo == null ? "{}" : cuerpo.ToString(), Encoding.UTF8, "application/json")).Result;
        }

        /// <summary>
        /// POST counterpart of Leer: it asserts success and parses a non-empty response.
        /// </summary>
        private JToken Enviar(string ruta, JToken cuerpo)
        {
            HttpResponseMessage r = Post(ruta, cuerpo);
            string respuesta = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, ruta + ": " + respuesta);
            return respuesta == string.Empty ? null : JToken.Parse(respuesta);
        }

        /// <summary>
        /// Runs one statement on the database named by the environment variable that the host reads
        /// as DataSources:0:ConnectionString, so tests and host hit the same database.
        /// </summary>
        private static void Sql(string sentencia, params (string, object)[] parametros)
        {
            // A new connection is opened per call and disposed when the using blocks end, so
            // nothing created here stays tied to the test's lifetime through this object.
            using (var cn = new SqlConnection(Environment.GetEnvironmentVariable("DataSources__0__ConnectionString")))
            using (var cmd = new SqlCommand(sentencia, cn))
            {
                // Each tuple is a parameter name and its value, for example ("@Id", 10).
                // AddWithValue infers the SQL type from the .NET value.
                foreach (var (nombre, valor) in parametros)
                    cmd.Parameters.AddWithValue(nombre, valor);
                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same as Sql but returns the first column of the first row. It returns null when there is
        /// no row, and the callers' casts then fail.
        /// </summary>
        private static object Escalar(string sentencia, params (string, object)[] parametros)
        {
            using (var cn = new SqlConnection(Environment.GetEnvironmentVariable("DataSources__0__ConnectionString")))
            using (var cmd = new SqlCommand(sentencia, cn))
            {
                foreach (var (nombre, valor) in parametros)
                    cmd.Parameters.AddWithValue(nombre, valor);
                cn.Open();
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>Un elemento nuevo del catálogo de la ruta, con los campos del JSON de "create" más los dados.</summary>
        private JObject Alta(string ruta, JObject campos)
        {
            // The create template supplies server defaults. A random code with company 1 and
            // branch 1 goes in first, then the caller's fields, so a caller's "code" or "idBranch"
            // overrides them (Cartera passes "SUC01").
            var info = (JObject)Leer(ruta + "create");
            info.Merge(new JObject { ["code"] = Codigo("C"), ["idCompany"] = 1, ["idBranch"] = 1 });
            info.Merge(campos);
            // Returns the saved object as the update endpoint answers it; callers read "identity"
            // from it.
            return (JObject)Enviar(ruta + "update", info);
        }

        private JObject Catalogo(string catalogo, JObject campos)
        {
            // Every credit catalog lives under api/credito/<catalog>/.
            return Alta(Credito + catalogo + "/", campos);
        }

        private JObject Documento(string documento, JObject campos)
        {
            // Documents use the same template-then-update flow as catalogs, but without the code,
            // company and branch defaults.
            var doc = (JObject)Leer(Credito + documento + "/create");
            // JSON.NET concatenates arrays on merge by default. Replace makes the caller's
            // "details" array take the place of the template's, so a document holds only the lines
            // the test sends.
            doc.Merge(campos, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            return (JObject)Enviar(Credito + documento + "/update", doc);
        }

        private int Paso(string documento, string tag)
        {
            // Single throws if the document type has no step with that tag or has more than one,
            // so a renamed or duplicated step fails here rather than in the call that advances.
            return (int)((JArray)Leer(Credito + documento + "/document-type")["workflowSteps"]).Single(s => (string)s["tag"] == tag)["idWorkflowStep"];
        }

        private void Avanzar(string documento, string id, string tag, JObject argumentos)
        {
            // The step is resolved on every call, which costs one extra GET per advance; the
            // arguments travel as the JSON body.
            Enviar(Credito + documento + "/next-step?documentID=" + id + "&idWorkflowStep=" + Paso(documento, tag), argumentos);
        }

        /// <summary>Deudor, tipo de cobro con su concepto de abono y caja con corte abierto; la sucursal 1 con sus datos de crédito.</summary>
        private (int deudor, int cobroTipo, int caja) Cartera(int diasCredito)
        {
            // Fixed code rather than a random one; per the summary above, this registers branch
            // 1's credit data.
            Catalogo("sucursales", new JObject { ["code"] = "SUC01" });
            // Afectador "R" marks the abono concept; the cobro type below points to it, and the
            // test on get-conceptos looks for an active "R" concept.
            int abono = (int)Catalogo("conceptos", new JObject { ["nombre"] = "Abono", ["afectador"] = "R" })["identity"];
            int cobroTipo = (int)Catalogo("cobros-tipos", new JObject { ["nombre"] = "Cobro", ["idConcepto"] = abono })["identity"];
            int deudor = (int)Catalogo("deudores", new JObject { ["nombre"] = "Deudor", ["diasCredito"] = diasCredito })["identity"];
            int caja = (int)Catalogo("cajas", new JObject { ["nombre"] = "Caja" })["identity"];
            // Opening the caja creates its current corte. Cobranzas need it: the rejection test
            // closes it and the save then fails.
            Leer(Credito + "cajas/abrir?idCaja=" + caja + "&idCajero=2&idTurno=1");
            return (deudor, cobroTipo, caja);
        }

        /// <summary>Cuenta por cobrar de 2 × 50 al deudor; aplicada (cargo al estado de cuenta) si se pide.</summary>
        private JObject CuentaPorCobrar(int deudor, string vencimiento, bool aplicar)
        {
            // One line of cantidad 2 at precio 50, so the total is 100, the figure the tests
            // assert for total, saldo and snapshots.
            JObject cxc = Documento("cuentas-por-cobrar-tit", new JObject
            {
                ["idSucursal"] = 1, ["idDeudor"] = deudor, ["condicionesPago"] = "C", ["vencimiento"] = vencimiento,
                ["fechaDocumentoRef"] = "2026-01-01T00:00:00",
                ["details"] = new JArray(new JObject { ["id"] = 0, ["state"] = "ADDED", ["idConcepto"] = 1, ["descripcionConcepto"] = "Venta", ["cantidad"] = 2, ["precioUnitario"] = 50 })
            });
            string id = (string)cxc["identity"];
            // Only an applied cuenta por cobrar has a saldo the cobranza and queue tests can work
            // on; unapplied ones stay as drafts.
            if (aplicar)
                Avanzar("cuentas-por-cobrar-tit", id, "APPLY", new JObject { ["FechaMovimiento"] = DateTime.Today });
            // Reloading gives the server-filled fields (fechaSys, computed vencimiento, saldo)
            // that Cobranza and the assertions read.
            return (JObject)Leer(Credito + "cuentas-por-cobrar-tit/get-detail?documentID=" + id);
        }

        private JObject Cobranza(int cobroTipo, int caja, JObject cxc, decimal importe)
        {
            // Each cobranza has a single line paying the given importe against the cuenta por
            // cobrar, identified by its identity and its fechaSys.
            return Documento("cobranzas-tit", new JObject
            {
                ["idSucursal"] = 1, ["idCaja"] = caja, ["idCobroTipo"] = cobroTipo, ["condicionesPago"] = "C", ["fechaAfectacion"] = DateTime.Today,
                ["details"] = new JArray(new JObject { ["id"] = 0, ["state"] = "ADDED", ["idCuentaPorCobrarTit"] = cxc["identity"], ["fechaCuentaPorCobrar"] = cxc["fechaSys"], ["importe"] = importe })
            });
        }

        /// <summary>Los campos que cada catálogo exige además de los que llena "create" (reglas de sus servicios).</summary>
        private JObject Requeridos(string catalogo)
        {
            switch (catalogo)
            {
                // The credit company record wraps kernel company 1 as empresaBase. Identity 0
                // makes update create it, and blocking type "N" differs from the "P" set by the
                // queue test.
                case "empresas":
                    return new JObject { ["identity"] = 0, ["empresaBase"] = Leer("api/kernel/security/empresas/get-detail-id?itemID=1"), ["tipoBloqueoDeudores"] = "N" };
                case "formaspago":
                    // A credit forma de pago needs a base forma de pago in accounting, so one is
                    // created first with its own random code and linked by identity.
                    var base_ = (JObject)Leer("api/contabilidad/formas-pago/create");
                    base_.Merge(new JObject { ["code"] = Codigo("F"), ["nombre"] = "Efectivo", ["idCompany"] = 1, ["idBranch"] = 1 });
                    return new JObject { ["idFormaPagoBase"] = Enviar("api/contabilidad/formas-pago/update", base_)["identity"] };
                case "grupos-deudores":
                    return new JObject { ["contribuyente"] = new JObject { ["rfc"] = "XAXX010101000", ["razonSocial"] = "Público en general" } };
                case "notas-tipos":
                    // A nota type needs a cobro type, which is created on the spot; an empty
                    // concept list is sent explicitly.
                    return new JObject { ["idCobroTipo"] = Catalogo("cobros-tipos", new JObject { ["nombre"] = "Nota" })["identity"], ["notaTipoConceptos"] = new JArray() };
                default:
                    // All other catalogs need nothing beyond the template and the name set by the
                    // caller.
                    return new JObject();
            }
        }

        /// <summary>
        /// One run per catalog: create, read back, search, deactivate and delete through the same
        /// generic endpoints.
        /// </summary>
        [Theory]
        [InlineData("cajas")]
        [InlineData("cajeros")]
        [InlineData("cobros-tipos")]
        [InlineData("conceptos")]
        [InlineData("depositos-tipos")]
        [InlineData("deudores")]
        [InlineData("empresas")]
        [InlineData("formaspago")]
        [InlineData("grupos-deudores")]
        [InlineData("notas-tipos")]
        [InlineData("perfiles-auto-cobros-tipos")]
        [InlineData("sucursales")]
        public void Credito_CatalogoSeGuardaBuscaDesactivaYElimina(string catalogo)
        {
            string ruta = Credito + catalogo + "/";
            var campos = Requeridos(catalogo);
            // The name is set after Requeridos, so for formaspago it names the credit record while
            // the base record keeps the name given in Requeridos.
            campos["nombre"] = "Nombre de prueba";
            JObject guardado = Catalogo(catalogo, campos);
            int id = (int)guardado["identity"];

            // Reading by id and comparing codes shows the stored record is the one just created,
            // not another with the same id.
            Assert.Equal((string)guardado["code"], (string)Leer(ruta + "get-detail-id?itemID=" + id)["code"]);
            var condicion = new JObject { ["field"] = "Codigo", ["operator"] = "=", ["value"] = guardado["code"], ["valueType"] = "string" };
            // Search takes a list of field conditions; the row must show up when filtering by the
            // random code, scoped to branch 1.
            Assert.Contains(((JArray)Enviar(ruta + "search?idBranch=1", new JObject { ["conditions"] = new JArray(condicion) })["rows"]), f => (int)f["id"] == id);
            // change-status is a POST with no body (sent as "{}"); the next read proves the flag
            // was stored.
            Enviar(ruta + "change-status?itemID=" + id + "&active=false", null);
            Assert.False((bool)Leer(ruta + "get-detail-id?itemID=" + id)["active"]);
            Assert.True(client.DeleteAsync(ruta + "delete?itemID=" + id).Result.IsSuccessStatusCode);
        }

        /// <summary>
        /// One run per document type: create, read, search and delete while still a draft.
        /// </summary>
        [Theory]
        [InlineData("anticipos")]
        [InlineData("depositos")]
        [InlineData("cuentas-por-cobrar-tit")]
        [InlineData("cobranzas-tit")]
        [InlineData("notas")]
        public void Credito_DocumentoSeGuardaLeeBuscaYElimina(string documento)
        {
            string ruta = Credito + documento + "/";
            JObject doc;
            // Anticipos and depositos need no deudor. The other three start from an unapplied
            // cuenta por cobrar, which is then replaced by the cobranza or nota built on it.
            if (documento != "anticipos" && documento != "depositos")
            {
                var (deudor, cobroTipo, caja) = Cartera(0);
                // An unapplied cuenta por cobrar keeps the document deletable as a draft at the
                // end.
                doc = CuentaPorCobrar(deudor, "1900-01-01T00:00:00", false);
                if (documento == "cobranzas-tit")
                    doc = Cobranza(cobroTipo, caja, doc, 100);
                if (documento == "notas")
                    doc = Documento("notas", new JObject { ["idSucursal"] = 1, ["idDeudor"] = deudor });
            }
            else
                doc = Documento(documento, new JObject { ["idSucursal"] = 1, ["observaciones"] = "Prueba", ["referencia"] = "Prueba" });
            string id = (string)doc["identity"];
            // Document identities are 18-character strings, the same width as the CXC column of
            // the temporary table in the redondeo test.
            Assert.Equal(18, id.Length);

            // Status 1 is what a newly saved document reads back as; the search below shows it as
            // "Borrador".
            Assert.Equal(1, (int)Leer(ruta + "get-detail?documentID=" + id)["status"]);
            JArray filas = (JArray)Enviar(ruta + "search?idSucursal=1", new JObject { ["conditions"] = new JArray() })["rows"];
            // Single fails if the new id is missing from the search rows or appears more than
            // once.
            Assert.Equal("Borrador", (string)filas.Single(f => (string)f["id"] == id)["estatus"]);
            // Deleting works because the document was never advanced past its first state.
            Assert.True(client.DeleteAsync(ruta + "delete?documentID=" + id).Result.IsSuccessStatusCode);
        }

        /// <summary>
        /// Get-or-create by code: any non-success on the lookup is taken as absence, and then the
        /// code, company 1 and the given branch are merged into the caller's object before saving.
        /// Branch 0 is used for shared catalogs such as divisas.
        /// </summary>
        private JToken Obtener(string ruta, string codigo, int sucursal, JObject alta)
        {
            HttpResponseMessage r = client.GetAsync(ruta + "get-detail-code?idBranch=" + sucursal + "&code=" + codigo).Result;
            // The existing record's fields are left untouched; only its identity is returned.
            if (r.IsSuccessStatusCode)
                return JToken.Parse(r.Content.ReadAsStringAsync().Result)["identity"];
            alta.Merge(new JObject { ["code"] = codigo, ["idCompany"] = 1, ["idBranch"] = sucursal });
            return Enviar(ruta + "update", alta)["identity"];
        }

        /// <summary>
        /// File field as the file endpoints take it: an empty _id for a new file, an owner bucket,
        /// the extension and the bytes in Base64.
        /// </summary>
        private static JObject Archivo(byte[] contenido, string extension)
        {
            return new JObject { ["_id"] = "", ["owner"] = "accounting-certificados", ["contentType"] = "binary", ["extension"] = extension,
                ["content"] = Convert.ToBase64String(contenido) };
        }

        /// <summary>
        /// Lo que pide facturar una cuenta por cobrar, dado de alta por la API: CSD de prueba y su serie, régimen y RFC de la
        /// empresa 1, código postal de la sucursal 1 (lugar de expedición), divisa MXN y unidad de medida con clave del SAT.
        /// Devuelve la serie, la divisa y la unidad.
        /// </summary>
        private (int serie, int divisa, int unidad) Facturacion()
        {
            // RandomNumberGenerator.GetInt32 excludes the upper bound, so four digits from 1000 to
            // 9998 are appended; the string's ASCII bytes become the certificate's serial number.
            string numero = "3000100000040000" + RandomNumberGenerator.GetInt32(1000, 9999);
            using RSA llave = RSA.Create(2048);
            // A self-signed RSA 2048 certificate with a SHA-256 PKCS#1 signature stands in for the
            // test CSD; the using declarations dispose key and certificate when the method
            // returns.
            var solicitud = new CertificateRequest("CN=EMPRESA DE PRUEBA", llave, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using X509Certificate2 cer = solicitud.Create(solicitud.SubjectName, X509SignatureGenerator.CreateForRSA(llave, RSASignaturePadding.Pkcs1),
                DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1), Encoding.ASCII.GetBytes(numero));
            // The private key is exported as encrypted PKCS#8 (AES-256-CBC, SHA-256, 1000
            // iterations) under the same password sent as passwordPK, which the server needs to
            // open it.
            byte[] key = llave.ExportEncryptedPkcs8PrivateKey("12345678a", new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 1000));
            JToken certificado = Enviar("api/contabilidad/cfd-certificados/update", new JObject { ["code"] = Codigo("CSD"), ["nombre"] = "CSD",
                ["passwordPK"] = "12345678a", ["idCompany"] = 1, ["idBranch"] = 1, ["certificado"] = Archivo(cer.RawData, "cer"), ["llavePrivada"] = Archivo(key, "key") })["identity"];
            // The series is tied to the certificate just stored; its code starts with "S", which
            // Credito_CuentaPorCobrarSeFactura checks on the invoiced document.
            int serie = (int)Enviar("api/contabilidad/cfdseries/update", new JObject { ["code"] = Codigo("S"), ["idCFDCertificado"] = certificado, ["idCompany"] = 1, ["idBranch"] = 1 })["identity"];

            var empresa = (JObject)Leer("api/contabilidad/empresas/get-detail-id?itemID=1");
            empresa["idRegimenFiscal"] = 601;
            empresa["contribuyente"]["rfc"] = "EPR010101AB1";
            empresa["contribuyente"]["razonSocial"] = "Empresa de Prueba SA de CV";
            empresa["contribuyente"]["idCompany"] = 1;
            // An existing contribuyente code is kept; one is filled in only when the company has
            // none, since the update needs it.
            if ((string)empresa["contribuyente"]["code"] == string.Empty)
                empresa["contribuyente"]["code"] = "EMP-EPR010101AB1";
            Enviar("api/contabilidad/empresas/update", empresa);
            var sucursal = (JObject)Leer("api/kernel/security/sucursales/get-detail-id?itemID=1");
            // The branch postal code is the place of issue on the invoice.
            sucursal["domicilio"]["codigoPostal"] = "06000";
            Enviar("api/kernel/security/sucursales/update", sucursal);

            // Divisa and unit category are get-or-create at branch 0, so repeated runs reuse them;
            // unit type and unit are new every call because Alta always creates.
            int divisa = (int)Obtener("api/contabilidad/divisas/", "MXN", 0, new JObject { ["nombre"] = "Peso mexicano", ["decimales"] = 2 });
            JToken clave = Obtener("api/contabilidad/categorias-unidades-medida/", "H87", 0, new JObject { ["nombre"] = "Pieza" });
            JToken tipo = Alta("api/inventario/unidades-medida-tipo/", new JObject { ["nombre"] = "Unidad" })["identity"];
            // The unit is the base of its type with factor 1 and points to the fiscal unit
            // category found or created above.
            int unidad = (int)Alta("api/inventario/unidades-medida/", new JObject { ["nombre"] = "Pieza", ["abreviatura"] = "PZA",
                ["idUnidadMedidaTipo"] = tipo, ["idCategoriaFiscal"] = clave, ["base"] = true, ["factor"] = 1 })["identity"];
            return (serie, divisa, unidad);
        }

        /// <summary>
        /// La cuenta por cobrar de una serie se factura (genera-factura): queda con su comprobante, su factura, la serie y
        /// el folio; la factura se lee, se busca por texto y por la búsqueda del documento.
        /// </summary>
        [Fact]
        public void Credito_CuentaPorCobrarSeFactura()
        {
            // Only the deudor is needed from Cartera; the cobro type and caja are discarded.
            var (deudor, _, _) = Cartera(0);
            var (serie, divisa, unidad) = Facturacion();
            // Unlike CuentaPorCobrar, this document carries the series, divisa and tipoCambio 1,
            // and a product key and unit on the line, which invoicing needs; it is never applied.
            string id = (string)Documento("cuentas-por-cobrar-tit", new JObject
            {
                ["idSucursal"] = 1, ["idDeudor"] = deudor, ["condicionesPago"] = "C", ["idCFDSerie"] = serie, ["idDivisa"] = divisa, ["tipoCambio"] = 1,
                ["fechaDocumentoRef"] = "2026-01-01T00:00:00",
                ["details"] = new JArray(new JObject { ["id"] = 0, ["state"] = "ADDED", ["idConcepto"] = 1, ["descripcionConcepto"] = "Venta",
                    ["claveProductoServicio"] = "01010101", ["idUnidadMedida"] = unidad, ["cantidad"] = 1, ["precioUnitario"] = 80 })
            })["identity"];
            // genera-factura takes a list of documents in the body and the series, payment method
            // PUE and branch in the query string.
            Enviar(Credito + "cuentas-por-cobrar-tit/genera-factura?IdCfdSerie=" + serie + "&CodigoMetodoPago=PUE&CuentaBanco=&IdSucursal=1&IdContribuyente=0",
                new JArray(new JObject { ["id"] = id }));

            JToken cxc = Leer(Credito + "cuentas-por-cobrar-tit/get-detail?documentID=" + id);
            string factura = (string)cxc["idFactura"];
            // A comprobante identity of 18 characters shows the fiscal document was created and
            // linked to the cuenta por cobrar.
            Assert.Equal(18, ((string)cxc["idComprobanteTit"]).Length);
            Assert.StartsWith("S", (string)cxc["serie"]);
            Assert.True((long)cxc["folioFactura"] > 0);
            // The invoice read by its own id must point back to the same comprobante fiscal as the
            // cuenta por cobrar.
            Assert.Equal((string)cxc["idComprobanteTit"], (string)Leer(Credito + "facturas/get-detail?documentID=" + factura)["comprobanteFiscal"]["identity"]);
            // The folio in the text search comes back as a string, so it is compared with the
            // cuenta por cobrar's numeric folio as text.
            Assert.Contains((JArray)Leer(Credito + "facturas/search-facturas?idBranch=1&keyword=" + factura + "&idDeudor=" + deudor + "&idGrupoDeudor=0"),
                f => (string)f["idFactura"] == factura && (string)f["folio"] == cxc["folioFactura"].ToString());
            Assert.Contains((JArray)Enviar(Credito + "facturas/search?idSucursal=1", new JObject { ["conditions"] = new JArray() })["rows"], f => (string)f["id"] == factura);
        }

        /// <summary>
        /// Cobranza aplicada de una cuenta por cobrar facturada (timbrada) de un deudor facturable, en una caja con la serie de
        /// Facturacion(); su tipo de cobro genera (y timbra) el comprobante de pago al aplicarse si se pide. La empresa 1 timbra
        /// con DIGIBOX e imprime los comprobantes de pago con un formato de prueba; el comprobante de pago lleva la divisa XXX.
        /// Con una moneda que no es MXN, la cuenta por cobrar va en esa divisa, la empresa lleva la divisa MXN y el tipo de
        /// cambio de la moneda a MXN se guarda por la API de divisas con venta 17.50 (compra 17.20).
        /// </summary>
        private string CobranzaFacturada(bool comprobantePago, string moneda = "MXN")
        {
            // Each call sets up fresh invoicing data, and "XXX" is ensured because the payment
            // comprobante is issued in that divisa.
            var (serie, divisa, unidad) = Facturacion();
            Obtener("api/contabilidad/divisas/", "XXX", 0, new JObject { ["nombre"] = "Sin divisa", ["decimales"] = 2 });
            var empresa = (JObject)Leer("api/contabilidad/empresas/get-detail-id?itemID=1");
            decimal tipoCambio = 1;
            // For a foreign currency the rate is stored from that currency to MXN with venta
            // 17.50, the company's currency becomes MXN, and the local variable switches so the
            // cuenta por cobrar below is issued in the foreign currency at 17.50.
            if (moneda != "MXN")
            {
                int extranjera = (int)Obtener("api/contabilidad/divisas/", moneda, 0, new JObject { ["nombre"] = moneda, ["decimales"] = 2 });
                tipoCambio = 17.50m;
                Enviar("api/contabilidad/divisas/update-tipos-cambio", new JArray(new JObject { ["state"] = "ADDED", ["idEmpresa"] = 1,
                    ["idDivisaOrigen"] = extranjera, ["idDivisaDestino"] = divisa, ["precioCompra"] = 17.20m, ["precioVenta"] = tipoCambio, ["precioOtro"] = 17.20m }));
                empresa["idDivisa"] = divisa;
                divisa = extranjera;
            }
            // First fails if the keyword search returns no PAC with exactly that code, so the
            // company never saves without one.
            empresa["idPac"] = ((JArray)Leer("api/contabilidad/pacs/search-keyword?idBranch=1&keyword=DIGIBOX")).First(p => (string)p["codigo"] == "DIGIBOX")["id"];
            // The payment format is a minimal rdlc file uploaded through the formatos endpoint;
            // its identity becomes the company's payment format.
            empresa["idFormatoPago"] = Enviar("api/kernel/general/formatos/update", new JObject { ["code"] = Codigo("F"), ["nombre"] = "Pago", ["idCompany"] = 1,
                ["idBranch"] = 1, ["archivo"] = new JObject { ["_id"] = "", ["owner"] = "dbo-Formatos", ["contentType"] = "binary", ["extension"] = "rdlc",
                    ["content"] = Convert.ToBase64String(Encoding.UTF8.GetBytes("<Report/>")) } })["identity"];
            // One update carries currency, PAC and format together, after all three have been set
            // on the object read above.
            Enviar("api/contabilidad/empresas/update", empresa);

            Catalogo("sucursales", new JObject { ["code"] = "SUC01" });
            int abono = (int)Catalogo("conceptos", new JObject { ["nombre"] = "Abono", ["afectador"] = "R" })["identity"];
            // The comprobantePago flag decides whether applying the cobranza issues the payment
            // comprobante by itself.
            int cobroTipo = (int)Catalogo("cobros-tipos", new JObject { ["nombre"] = "Cobro", ["idConcepto"] = abono, ["comprobantePago"] = comprobantePago })["identity"];
            // The RFC gets six random digits on each call.
            int deudor = (int)Catalogo("deudores", new JObject { ["nombre"] = "Deudor", ["facturable"] = true, ["contribuyente"] = new JObject
                { ["rfc"] = "XEX" + RandomNumberGenerator.GetInt32(100000, 999999) + "AB1", ["razonSocial"] = "Cliente de prueba", ["idUsoCFDI"] = 3 } })["identity"];
            // The caja carries the series, which the payment comprobante is issued with.
            int caja = (int)Catalogo("cajas", new JObject { ["nombre"] = "Caja", ["idCFDSerie"] = serie })["identity"];
            Leer(Credito + "cajas/abrir?idCaja=" + caja + "&idCajero=2&idTurno=1");

            string id = (string)Documento("cuentas-por-cobrar-tit", new JObject
            {
                ["idSucursal"] = 1, ["idDeudor"] = deudor, ["condicionesPago"] = "C", ["idCFDSerie"] = serie, ["idDivisa"] = divisa, ["tipoCambio"] = tipoCambio,
                ["fechaDocumentoRef"] = "2026-01-01T00:00:00",
                ["details"] = new JArray(new JObject { ["id"] = 0, ["state"] = "ADDED", ["idConcepto"] = 1, ["descripcionConcepto"] = "Venta",
                    ["claveProductoServicio"] = "01010101", ["idUnidadMedida"] = unidad, ["cantidad"] = 1, ["precioUnitario"] = 80 })
            })["identity"];
            // The cuenta por cobrar is applied before it is invoiced, with payment method PPD, so
            // it can then receive a separate payment.
            Avanzar("cuentas-por-cobrar-tit", id, "APPLY", new JObject { ["FechaMovimiento"] = DateTime.Today });
            Enviar(Credito + "cuentas-por-cobrar-tit/genera-factura?IdCfdSerie=" + serie + "&CodigoMetodoPago=PPD&CuentaBanco=&IdSucursal=1&IdContribuyente=0",
                new JArray(new JObject { ["id"] = id }));
            var cxc = (JObject)Leer(Credito + "cuentas-por-cobrar-tit/get-detail?documentID=" + id);

            // Payment form "01" is found or created in accounting at branch 1, and a new credit
            // forma de pago is linked to it every call.
            JToken efectivo = Obtener("api/contabilidad/formas-pago/", "01", 1, new JObject { ["nombre"] = "Efectivo" });
            JToken formaPago = Catalogo("formaspago", new JObject { ["nombre"] = "Efectivo", ["idFormaPagoBase"] = efectivo })["identity"];
            // The payment amount, 80, equals the line total of 1 × 80 and the cobranza line, so
            // the whole saldo is paid.
            var pago = new JObject { ["IdFormaPago"] = formaPago, ["Fecha"] = DateTimeOffset.Now, ["Monto"] = 80,
                ["cuentasPorCobrar"] = new JArray(new JObject { ["IdCuentaPorCobrarTit"] = id, ["Importe"] = 80 }) };
            string cobranza = (string)Cobranza(cobroTipo, caja, cxc, 80)["identity"];
            // The APPLY step takes formasPago as a JSON string, not a nested object, hence the
            // ToString.
            Avanzar("cobranzas-tit", cobranza, "APPLY", new JObject { ["formasPago"] = new JObject { ["IdCaja"] = caja, ["FormaPagoDetail"] = new JArray(pago) }.ToString() });
            return cobranza;
        }

        /// <summary>El XML del comprobante fiscal del comprobante de pago de la cobranza, leído del servidor de archivos.</summary>
        private string XmlComprobantePago(string cobranza)
        {
            // The endpoint answers with a file descriptor whose uri may use backslashes; they
            // become slashes to form a path under file-server/.
            JToken xml = Leer(Credito + "cobranzas-tit/xml-comprobante?idCobranza=" + cobranza);
            return client.GetStringAsync("file-server/" + ((string)xml["uri"]).Replace('\\', '/')).Result;
        }

        /// <summary>
        /// El comprobante de pago de una cobranza aplicada cuyo tipo de cobro no lo genera se genera sin condiciones: queda
        /// timbrado (su XML lleva el timbre fiscal) y la acción contesta true. El pago lleva el tipo de cambio (venta) de su
        /// moneda a la de la empresa: en pesos es 1 y no se escribe; en dólares, 17.50. Igual al regenerarlo y timbrarlo de
        /// nuevo (timbrar-comprobante-pago).
        /// </summary>
        [Theory]
        [InlineData("MXN", null)]
        [InlineData("USD", "17.50")]
        public void Credito_ComprobantePagoSinCondicionesSeGeneraYSeTimbra(string moneda, string tipoCambioP)
        {
            // Created with comprobantePago false, so applying leaves no payment comprobante, which
            // the next assertion checks as an empty id.
            string cobranza = CobranzaFacturada(false, moneda);
            Assert.Equal(string.Empty, (string)Leer(Credito + "cobranzas-tit/get-detail?documentID=" + cobranza)["idComprobantePago"]);

            Assert.True((bool)Enviar(Credito + "cobranzas-tit/generar-comprobante-pago-sin-condiciones?IdCobranza=" + cobranza, null));
            string xml = XmlComprobantePago(cobranza);
            Assert.Contains("tfd:TimbreFiscalDigital", xml);
            // Only the opening tag of the payment element is taken, so the attributes read come
            // from it and not from other elements.
            string pago = Regex.Match(xml, "<pago10:Pago [^>]*>").Value;
            Assert.Contains("MonedaP=\"" + moneda + "\"", pago);
            // The pattern match yields the captured rate or null when the attribute is absent: for
            // MXN the expected null means TipoCambioP is not written; for USD it must read
            // "17.50".
            Assert.Equal(tipoCambioP, Regex.Match(pago, "TipoCambioP=\"([^\"]*)\"") is { Success: true } m ? m.Groups[1].Value : null);

            string comprobantePago = (string)Leer(Credito + "cobranzas-tit/get-detail?documentID=" + cobranza)["idComprobantePago"];
            // Timbrar is posted without a success check; its text answer must end with "
            // Timbrado".
            Assert.EndsWith(" Timbrado", Post(Credito + "cuentas-por-cobrar-tit/timbrar-comprobante-pago?idComprobantePago=" + comprobantePago, null).Content.ReadAsStringAsync().Result);
            // The XML is fetched again after stamping, and the rate must be unchanged.
            pago = Regex.Match(XmlComprobantePago(cobranza), "<pago10:Pago [^>]*>").Value;
            Assert.Equal(tipoCambioP, Regex.Match(pago, "TipoCambioP=\"([^\"]*)\"") is { Success: true } r ? r.Groups[1].Value : null);
        }

        /// <summary>
        /// Sustituir el comprobante de pago timbrado de una cobranza cancela el original y deja uno nuevo, relacionado con él
        /// (04) y timbrado con otro UUID.
        /// </summary>
        [Fact]
        public void Credito_ComprobantePagoSustitutoQuedaTimbrado()
        {
            // With comprobantePago true the cobranza already has a stamped payment comprobante
            // when CobranzaFacturada returns.
            string cobranza = CobranzaFacturada(true);
            // [^>]* keeps the match inside the TimbreFiscalDigital tag, so the UUID taken is the
            // stamp's, not the related UUID that the substitute also carries.
            string original = Regex.Match(XmlComprobantePago(cobranza), "TimbreFiscalDigital[^>]* UUID=\"([^\"]+)\"").Groups[1].Value;
            Assert.NotEqual(string.Empty, original);

            Enviar(Credito + "cobranzas-tit/sustituir-comprobante-pago?IdCobranza=" + cobranza, null);
            string sustituto = XmlComprobantePago(cobranza);
            // Relation type 04 together with the original UUID in the new XML links the substitute
            // to the cancelled comprobante.
            Assert.Contains("TipoRelacion=\"04\"", sustituto);
            Assert.Contains("UUID=\"" + original + "\"", sustituto);
            string nuevo = Regex.Match(sustituto, "TimbreFiscalDigital[^>]* UUID=\"([^\"]+)\"").Groups[1].Value;
            Assert.NotEqual(string.Empty, nuevo);
            Assert.NotEqual(original, nuevo);
        }

        /// <summary>
        /// El PDF del comprobante de pago timbrado al aplicar la cobranza sale con el formato de pagos de la empresa de la
        /// sucursal (la 1), con su UUID; su concepto es la clave del SAT 84111506.
        /// </summary>
        [Fact]
        public void Credito_PdfDelComprobantePagoSaleConElFormatoDeLaEmpresa()
        {
            // The service product key is ensured at branch 0 before the cobranza is created, so
            // the payment comprobante's concept can use it.
            Obtener("api/contabilidad/categorias-articulos/", "84111506", 0, new JObject { ["nombre"] = "Servicios de facturación" });
            string cobranza = CobranzaFacturada(true);
            string uuid = Regex.Match(XmlComprobantePago(cobranza), "TimbreFiscalDigital[^>]* UUID=\"([^\"]+)\"").Groups[1].Value;

            JToken pdf = Leer(Credito + "cobranzas-tit/pdf-comprobante?idCobranza=" + cobranza);
            // The file is read as text; a PDF starts with "%PDF".
            string texto = client.GetStringAsync("file-server/" + ((string)pdf["uri"]).Replace('\\', '/')).Result;
            Assert.StartsWith("%PDF", texto);
            // The UUID is compared ignoring case.
            Assert.Contains(uuid, texto, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Anticipo de un deudor facturable (base 100 con IVA trasladado o ISR retenido, a tasa): FACTURAR emite su comprobante
        /// de ingreso con la serie de ingresos de la sucursal contable y SALDAR el de egreso con la de crédito (la de los
        /// comprobantes de egreso), no con la de ingresos.
        /// </summary>
        [Theory]
        [InlineData("002")]
        [InlineData("001")]
        public void Credito_AnticipoSaldadoEmiteElEgresoConLaSerieDeCredito(string tipoImpuesto)
        {
            // The series from Facturacion serves as the income series.
            var (ingresos, divisa, _) = Facturacion();
            // The credit series reuses the income series' certificate, read back from the stored
            // series.
            int credito = (int)Enviar("api/contabilidad/cfdseries/update", new JObject { ["code"] = Codigo("S"), ["idCompany"] = 1, ["idBranch"] = 1,
                ["idCFDCertificado"] = Leer("api/contabilidad/cfdseries/get-detail-id?itemID=" + ingresos)["idCFDCertificado"] })["identity"];
            var contable = (JObject)Leer("api/contabilidad/sucursales/get-detail-id?itemID=1");
            // The merge puts both series on the accounting branch; identity 0 goes to the update,
            // as for the credit company record.
            contable.Merge(new JObject { ["identity"] = 0, ["idCompany"] = 1, ["idBranch"] = 1, ["idSerieIngreso"] = ingresos, ["idSerieCredito"] = credito });
            Enviar("api/contabilidad/sucursales/update", contable);
            var empresa = (JObject)Leer("api/contabilidad/empresas/get-detail-id?itemID=1");
            empresa["idDivisa"] = divisa;
            empresa["idPac"] = ((JArray)Leer("api/contabilidad/pacs/search-keyword?idBranch=1&keyword=DIGIBOX")).First(p => (string)p["codigo"] == "DIGIBOX")["id"];
            Enviar("api/contabilidad/empresas/update", empresa);

            Catalogo("sucursales", new JObject { ["code"] = "SUC01" });
            int deudor = (int)Catalogo("deudores", new JObject { ["nombre"] = "Deudor", ["facturable"] = true, ["contribuyente"] = new JObject
                { ["rfc"] = "XEX" + RandomNumberGenerator.GetInt32(100000, 999999) + "AB1", ["razonSocial"] = "Cliente de prueba", ["idUsoCFDI"] = 3 } })["identity"];
            // Both payment-form levels are get-or-create here with code "01" at branch 1, so
            // repeated runs reuse them.
            JToken efectivo = Obtener("api/contabilidad/formas-pago/", "01", 1, new JObject { ["nombre"] = "Efectivo" });
            JToken formaPago = Obtener(Credito + "formaspago/", "01", 1, new JObject { ["nombre"] = "Efectivo", ["idFormaPagoBase"] = efectivo });
            // The tax type id is looked up by its code in SQL; the int cast fails when no row has
            // that code.
            JToken impuesto = Enviar("api/contabilidad/impuestos/update", new JObject { ["code"] = Codigo("I"), ["nombre"] = "IVA", ["factor"] = "T", ["idCompany"] = 1,
                ["idBranch"] = 1, ["idTipoImpuesto"] = (int)Escalar("SELECT IdTipoImpuesto FROM Accounting.TiposImpuestos WHERE Codigo = @c", ("@c", tipoImpuesto)) })["identity"];
            // Base 100 at tasa 0.16 gives 16 of tax and 116 in total, the figures sent with the
            // anticipo.
            string id = (string)Documento("anticipos", new JObject { ["idSucursal"] = 1, ["idDeudor"] = deudor, ["idFormaPago"] = formaPago, ["idImpuesto"] = impuesto,
                ["baseImpuesto"] = 100, ["tipoFactor"] = "T", ["tasaOCuota"] = 0.16m, ["importeImpuesto"] = 16, ["importe"] = 116, ["concepto"] = "Anticipo" })["identity"];

            // FACTURAR must come before SALDAR: the outgoing comprobante is issued when the
            // anticipo is settled, after the income one exists.
            Avanzar("anticipos", id, "FACTURAR", new JObject());
            Avanzar("anticipos", id, "SALDAR", new JObject());
            JToken anticipo = Leer(Credito + "anticipos/get-detail?documentID=" + id);
            Assert.Equal(ingresos, (int)anticipo["comprobanteIngreso"]["idSerie"]);
            // Type "E" marks the outgoing comprobante, which must carry the credit series rather
            // than the income series.
            Assert.Equal("E", (string)anticipo["comprobanteEgreso"]["tipoComprobante"]);
            Assert.Equal(credito, (int)anticipo["comprobanteEgreso"]["idSerie"]);
        }

        /// <summary>
        /// La cuenta por cobrar facturada de un pedido de Dorrivan, a un deudor con addenda AMECE cuyo contribuyente tiene
        /// población: regenerar la addenda (generar-adenda) la deja con la ciudad del receptor, la población del contribuyente.
        /// </summary>
        [Fact]
        public void Credito_AddendaRegeneradaConservaLaPoblacionDelReceptor()
        {
            var (serie, divisa, unidad) = Facturacion();
            // A random name makes the final ">name<" match possible only for this run's
            // population, not for data left by earlier runs.
            string poblacion = Codigo("Poblado ");
            // Country, state, municipality and population are created in a chain, each pointing to
            // the one before.
            JToken pais = Alta("api/kernel/general/paises/", new JObject { ["nombre"] = "México" })["identity"];
            JToken estado = Alta("api/kernel/general/estados/", new JObject { ["nombre"] = "Sinaloa", ["idPais"] = pais })["identity"];
            JToken municipio = Alta("api/kernel/general/municipios/", new JObject { ["nombre"] = "Culiacán", ["idEstado"] = estado })["identity"];
            JToken idPoblacion = Alta("api/kernel/general/poblaciones/", new JObject { ["nombre"] = poblacion, ["idMunicipio"] = municipio })["identity"];
            Catalogo("sucursales", new JObject { ["code"] = "SUC01" });
            // The population goes on both the deudor's and the contribuyente's domicilio, and the
            // addenda is found or created by code at branch 0.
            int deudor = (int)Catalogo("deudores", new JObject { ["nombre"] = "Deudor", ["facturable"] = true,
                ["domicilio"] = new JObject { ["idPoblacion"] = idPoblacion }, ["idComprobanteAddenda"] = Obtener("api/contabilidad/addendas/", "AMECE", 0, new JObject { ["nombre"] = "AMECE" }),
                ["contribuyente"] = new JObject { ["rfc"] = "XEX" + RandomNumberGenerator.GetInt32(100000, 999999) + "AB1", ["razonSocial"] = "Cliente de prueba",
                    ["idUsoCFDI"] = 3, ["domicilio"] = new JObject { ["calle"] = "Obregón", ["codigoPostal"] = "80000", ["idPoblacion"] = idPoblacion } } })["identity"];
            string articulo = Codigo("A");
            // The article code is also used as codigoConcepto on the cuenta por cobrar line, which
            // ties the invoiced line to the article.
            Alta("api/ventas/articulos/", new JObject { ["code"] = articulo, ["idUnidadMedida"] = unidad, ["articuloStock"] = new JObject { ["code"] = articulo,
                ["nombre"] = "Artículo", ["idUnidadMedida"] = unidad, ["descripcion"] = "", ["gtin"] = "", ["origen"] = "", ["idCompany"] = 1, ["idBranch"] = 1 } });
            string id = (string)Documento("cuentas-por-cobrar-tit", new JObject
            {
                ["idSucursal"] = 1, ["idDeudor"] = deudor, ["condicionesPago"] = "C", ["idCFDSerie"] = serie, ["idDivisa"] = divisa, ["tipoCambio"] = 1,
                ["fechaDocumentoRef"] = "2026-01-01T00:00:00",
                ["details"] = new JArray(new JObject { ["id"] = 0, ["state"] = "ADDED", ["idConcepto"] = 1, ["codigoConcepto"] = articulo, ["descripcionConcepto"] = "Venta",
                    ["claveProductoServicio"] = "01010101", ["idUnidadMedida"] = unidad, ["cantidad"] = 1, ["precioUnitario"] = 80 })
            })["identity"];
            Enviar(Credito + "cuentas-por-cobrar-tit/genera-factura?IdCfdSerie=" + serie + "&CodigoMetodoPago=PUE&CuentaBanco=&IdSucursal=1&IdContribuyente=0",
                new JArray(new JObject { ["id"] = id }));
            string pedido = Codigo("P");
            // There is no API call here for the pedido row, so it is inserted by SQL with the
            // cuenta por cobrar's identity and Timbrado false.
            Sql("INSERT INTO Sales.PedidosDorrivan (IdPedidoTit, FechaPedido, IdCuentaPorCobrar, Origen, Timbrado) VALUES (@p, @f, @c, 'DorrivanZalteza', @t)",
                ("@p", pedido), ("@f", DateTime.Today), ("@c", id), ("@t", false));

            // The custom endpoint takes the pedido code, the date as yyyy-MM-dd and the same
            // origin written in the inserted row.
            Enviar("api/custom/zalteza/credito/cuentasPorCobrar/generar-adenda?idPedidoTit=" + pedido + "&fecha=" + DateTime.Today.ToString("yyyy-MM-dd") + "&origen=DorrivanZalteza", null);
            string comprobante = (string)Leer(Credito + "cuentas-por-cobrar-tit/get-detail?documentID=" + id)["idComprobanteTit"];
            // The addenda text must contain the population name as element content.
            Assert.Contains(">" + poblacion + "<", client.GetStringAsync("api/contabilidad/comprobantes/get-addenda?idComprobanteFiscal=" + comprobante).Result);
        }

        /// <summary>El PDF del corte abierto de una caja es el informe de cortes de Crédito del servidor de informes, con el corte.</summary>
        [Fact]
        public void Credito_PdfDelCorteSePideAlServidorDeInformes()
        {
            // Cartera opens the caja, so its current corte id is set before the PDF is requested.
            var (_, _, caja) = Cartera(0);
            string corte = (string)Leer(Credito + "cajas/get-detail-id?itemID=" + caja)["idCorteActual"];

            JToken pdf = Leer(Credito + "cajas/pdf-corte?idCorte=" + corte);
            string texto = client.GetStringAsync("file-server/" + ((string)pdf["uri"]).Replace('\\', '/')).Result;
            Assert.StartsWith("%PDF", texto);
            // The corte id must appear in the PDF's text.
            Assert.Contains(corte, texto);
        }

        /// <summary>
        /// El deudor tiene 15 días de crédito: la cuenta por cobrar vence a los 15 días. Aplicada, su saldo es el total;
        /// una cobranza parcial y otra por el resto la dejan en cero con dos pagos, y sale de las pendientes del deudor.
        /// </summary>
        [Fact]
        public void Credito_CuentaPorCobrarSeAplicaYSeCobraHastaQuedarEnCero()
        {
            // Fifteen days of credit on the deudor drive the due date checked below.
            var (deudor, cobroTipo, caja) = Cartera(15);
            Assert.Contains((JArray)Leer(Credito + "conceptos/get-conceptos"), c => (string)c["afectador"] == "R" && (bool)c["activo"]);
            // The vencimiento sent is 1900-01-01, yet the stored one must be today plus 15, so the
            // server derives it from the deudor's credit days.
            JObject cxc = CuentaPorCobrar(deudor, "1900-01-01T00:00:00", true);
            string id = (string)cxc["identity"];
            Assert.Equal(DateTime.Today.AddDays(15), (DateTime)cxc["vencimiento"]);
            Assert.Equal(100m, (decimal)cxc["total"]);
            Assert.Equal(100m, (decimal)cxc["saldo"]);

            // The date range is wide enough to include any test date, and FechaFiltro F selects
            // which date it filters on.
            string pendientes = Credito + "cobranzas-tit/load-cxc-by-deudor?FechaIni=2000-01-01&FechaFin=2100-01-01&IdDeudor=" + deudor + "&FechaFiltro=F";
            Assert.Equal(100m, (decimal)((JArray)Leer(pendientes)).Single()["saldo"]);

            JObject requeridos = Requeridos("formaspago");
            requeridos["nombre"] = "Efectivo";
            JToken formaPago = Catalogo("formaspago", requeridos)["identity"];
            // Both cobranzas are built from the cuenta por cobrar read before any payment; only
            // the last id is kept for the checks after the loop.
            string ultima = null;
            // 60 and then 40 add up to the total of 100, so the saldo goes 100, 40, 0 and two
            // payments are counted.
            foreach (decimal importe in new[] { 60m, 40m })
            {
                var pago = new JObject { ["IdFormaPago"] = formaPago, ["Monto"] = importe,
                    ["cuentasPorCobrar"] = new JArray(new JObject { ["IdCuentaPorCobrarTit"] = id, ["Importe"] = importe }) };
                var formas = new JObject { ["formasPago"] = new JObject { ["IdCaja"] = caja, ["FormaPagoDetail"] = new JArray(pago) }.ToString() };
                ultima = (string)Cobranza(cobroTipo, caja, cxc, importe)["identity"];
                Avanzar("cobranzas-tit", ultima, "APPLY", formas);
            }
            JToken cobranza = Leer(Credito + "cobranzas-tit/get-detail?documentID=" + ultima);
            // After APPLY the cobranza is tied to the caja's open corte; an empty Guid would mean
            // none was set.
            Assert.NotEqual(Guid.Empty, (Guid)cobranza["idCorte"]);
            JToken cobrado = cobranza["formasPagosDetails"].Single();
            Assert.Equal(40m, (decimal)cobrado["monto"]);
            // The key is matched ignoring case, because the stored JSON may spell
            // IdCuentaPorCobrarTit with other casing.
            Assert.Equal(id, (string)((JObject)cobrado["cuentasPorCobrar"].Single()).GetValue("IdCuentaPorCobrarTit", StringComparison.OrdinalIgnoreCase));

            cxc = (JObject)Leer(Credito + "cuentas-por-cobrar-tit/get-detail?documentID=" + id);
            // 100 − 60 − 40 = 0; once the saldo is 0 the cuenta por cobrar leaves the pending list
            // checked below.
            Assert.Equal(0m, (decimal)cxc["saldo"]);
            Assert.Equal(2, (int)cxc["numPagos"]);
            Assert.Empty((JArray)Leer(pendientes));
        }

        /// <summary>
        /// Two rejections in one test: saving a cobranza against a closed caja, and saving a second
        /// deudor with the same code.
        /// </summary>
        [Fact]
        public void Credito_CobranzaSinCorteAbiertoYCodigoRepetidoSeRechazan()
        {
            var (deudor, cobroTipo, caja) = Cartera(0);
            JObject cxc = CuentaPorCobrar(deudor, "1900-01-01T00:00:00", true);
            // The current corte id is read from the caja and posted to cerrar, leaving the caja
            // with no open corte.
            Leer(Credito + "cajas/cerrar?idCorte=" + Leer(Credito + "cajas/get-detail-id?itemID=" + caja)["idCorteActual"]);
            var cobranza = (JObject)Leer(Credito + "cobranzas-tit/create");
            cobranza.Merge(new JObject { ["idSucursal"] = 1, ["idCaja"] = caja, ["idCobroTipo"] = cobroTipo,
                ["details"] = new JArray(new JObject { ["id"] = 0, ["state"] = "ADDED", ["idCuentaPorCobrarTit"] = cxc["identity"], ["importe"] = 1 }) });
            // Post is used without assertions because the save must fail; the message must name
            // the closed caja.
            HttpResponseMessage r = Post(Credito + "cobranzas-tit/update", cobranza);
            Assert.False(r.IsSuccessStatusCode);
            Assert.Contains("la caja a la que pertenece no está abierta", r.Content.ReadAsStringAsync().Result);

            var repetido = (JObject)Leer(Credito + "deudores/get-detail-id?itemID=" + deudor);
            // Identity 0 turns the loaded deudor into a new record with the old code, which update
            // must refuse.
            repetido["identity"] = 0;
            r = Post(Credito + "deudores/update", repetido);
            // Only the message is checked here, not the status.
            Assert.Contains("Ya existe un elemento con el mismo código.", r.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Da de alta por SQL en la empresa 1 la llave fija de un catálogo si no existe (con las columnas dadas) y lleva la
        /// secuencia de la tabla a la llave mayor, para que las altas por la API no choquen con ella.
        /// </summary>
        private static void Reservar(string tabla, string llave, int id, string columnas = "", string valores = "")
        {
            // columnas and valores must each start with a comma, since they are appended after
            // IdEmpresa and 1. For caja 7 this builds "(IdCaja, Codigo, IdEmpresa, IdImpresora,
            // GenFactGlobal, IdCFDSerie, IdCuenta) SELECT @Id, @Codigo, 1, 0, false, 0, 0". NOT
            // EXISTS leaves an existing row unchanged, so repeated runs don't fail.
            Sql("INSERT INTO " + tabla + " (" + llave + ", Codigo, IdEmpresa" + columnas + ") SELECT @Id, @Codigo, 1" + valores +
                " WHERE NOT EXISTS (SELECT 1 FROM " + tabla + " WHERE " + llave + " = @Id)", ("@Id", id), ("@Codigo", Codigo("R")));
            Sql("SELECT setval(pg_get_serial_sequence(@Tabla, @Llave), (SELECT MAX(" + llave + ") FROM " + tabla + "))",
                ("@Tabla", tabla.ToLowerInvariant()), ("@Llave", llave));
        }

        /// <summary>
        /// La cobranza por redondeo lee la tabla temporal global ##AAA (CobranzaFacade.PorRedondeo): sin ella falla; con
        /// ella, creada por otra conexión, la lee. A la cuenta por cobrar abierta le genera la cobranza (sucursal 10, tipo de
        /// cobro 30 y caja 7, fijos en PorRedondeo) con la forma de pago "01" por el saldo.
        /// </summary>
        [Fact]
        public void Credito_CobranzaPorRedondeoLeeLaTablaTemporalGlobal()
        {
            // The tipo from Cartera is used only to copy its abono concept onto the fixed tipo 30.
            var (deudor, cobroTipo, _) = Cartera(0);
            string cxc = (string)CuentaPorCobrar(deudor, "1900-01-01T00:00:00", true)["identity"];
            JObject efectivo = Requeridos("formaspago");
            efectivo["nombre"] = "Efectivo";
            // The "01" credit forma de pago is found or created with the fields Requeridos gives,
            // and its id is used to find the payment row at the end.
            JToken formaPago = Obtener(Credito + "formaspago/", "01", 1, efectivo);
            Reservar("dbo.Sucursales", "IdSucursal", 10);
            // The credit branch record for branch 10 is saved on top of the reserved kernel branch
            // row.
            Catalogo("sucursales", new JObject { ["code"] = "SUC10", ["idBranch"] = 10 });
            Reservar("Credit.CobrosTipos", "IdCobroTipo", 30);
            var tipo = (JObject)Leer(Credito + "cobros-tipos/get-detail-id?itemID=30");
            // Tipo 30 takes the same concept as the test's cobro type, and comprobantePago false
            // keeps applying from issuing a payment comprobante.
            tipo.Merge(new JObject { ["idConcepto"] = Leer(Credito + "cobros-tipos/get-detail-id?itemID=" + cobroTipo)["idConcepto"], ["comprobantePago"] = false });
            Enviar(Credito + "cobros-tipos/update", tipo);
            Reservar("Credit.Cajas", "IdCaja", 7, ", IdImpresora, GenFactGlobal, IdCFDSerie, IdCuenta", ", 0, false, 0, 0");
            // The caja is opened only when it has no open corte, so a corte left open by an
            // earlier run is reused.
            if ((Guid)Leer(Credito + "cajas/get-detail-id?itemID=7")["idCorteActual"] == Guid.Empty)
                Leer(Credito + "cajas/abrir?idCaja=7&idCajero=2&idTurno=1");

            // Without the table the endpoint must fail.
            Assert.False(Post(Credito + "cobranzas-tit/cobranza-por-redondeo", null).IsSuccessStatusCode);
            // The table is created in the same try/finally that drops it, so it is removed even
            // when the endpoint fails.
            Sql("CREATE TABLE ##AAA (CXC varchar(18))");
            try
            {
                // Two rows are inserted; the second is the applied cuenta por cobrar with saldo
                // 100.
                foreach (string id in new[] { "000000000000000000", cxc })
                    Sql("INSERT INTO ##AAA (CXC) VALUES (@CXC)", ("@CXC", id));
                Enviar(Credito + "cobranzas-tit/cobranza-por-redondeo", null);
            }
            finally
            {
                Sql("DROP TABLE ##AAA");
            }
            // The payment row is found by joining the form-of-payment rows to the cobranza lines
            // of this cuenta por cobrar, and its amount must equal the saldo of 100.
            Assert.Equal(100m, Convert.ToDecimal(Escalar("SELECT F.Monto FROM Credit.CobranzasFormasPago F JOIN Credit.CobranzasDet D ON D.IdCobranzaTit = F.IdCobranzaTit " +
                "WHERE D.IdCuentaPorCobrarTit = @Id AND F.IdFormaPago = @IdFormaPago", ("@Id", cxc), ("@IdFormaPago", (int)formaPago))));
        }

        /// <summary>
        /// Polls leer every 500 ms until listo accepts the value and returns that value. The
        /// elapsed time is checked before each sleep, so with a 120 s limit there are at most about
        /// 240 reads before the assertion fails with the last value.
        /// </summary>
        private static T Esperar<T>(Func<T> leer, Func<T, bool> listo, TimeSpan limite, string que)
        {
            Stopwatch reloj = Stopwatch.StartNew();
            T valor = leer();
            while (!listo(valor))
            {
                Assert.True(reloj.Elapsed < limite, "No pasó en " + limite.TotalSeconds + " s: " + que + ". Último: " + valor);
                Thread.Sleep(500);
                valor = leer();
            }
            return valor;
        }

        /// <summary>
        /// Takes the first job of the list and waits until it is completed or reports errors, so a
        /// failing job stops the wait early.
        /// </summary>
        private JToken TrabajoCompleto(string ruta, string que)
        {
            JToken trabajo = Esperar(() => ((JArray)Leer(ruta)).FirstOrDefault(),
                t => t != null && ((bool)t["completado"] || (int)t["cantidadErrores"] > 0), TimeSpan.FromSeconds(120), que);
            // A job that stopped with errors fails here, with the job's JSON in the message.
            Assert.True((bool)trabajo["completado"], que + ": " + trabajo);
            return trabajo;
        }

        /// <summary>
        /// Time window for the job lists, from one minute before to ten minutes after the given
        /// time; desde 10:31 gives 10:30 to 10:41.
        /// </summary>
        private static string Periodo(DateTimeOffset desde)
        {
            // The "o" format includes the offset; escaping keeps its '+' from being read as a
            // space in the query string.
            return "&fechaInicial=" + Uri.EscapeDataString(desde.AddMinutes(-1).ToString("o")) + "&fechaFinal=" + Uri.EscapeDataString(desde.AddMinutes(10).ToString("o"));
        }

        /// <summary>
        /// Una programación a la hora siguiente ligada a CREDIT_DEUDORES_BLOCK y CREDIT_EDO_CTA_FOTO encola los dos trabajos
        /// (el de bloqueo, uno por empresa con bloqueo): el deudor con una cuenta vencida queda bloqueado y la fotografía
        /// del día guarda su saldo; desbloquearlo lo quita de la lista.
        /// </summary>
        [Fact]
        public void Credito_BloqueoYFotografiaSeEncolanPorProgramacionYSeCompletan()
        {
            var (deudor, _, _) = Cartera(0);
            // The due date is five days ago ("s" is the sortable format), so the cuenta por cobrar
            // is overdue when blocking runs.
            string cxc = (string)CuentaPorCobrar(deudor, DateTime.Today.AddDays(-5).ToString("s"), true)["identity"];
            // A credit company record with blocking type "P" is created for company 1.
            Catalogo("empresas", new JObject { ["identity"] = 0, ["empresaBase"] = Leer("api/kernel/security/empresas/get-detail-id?itemID=1"), ["tipoBloqueoDeudores"] = "P" });

            DateTimeOffset ahora = DateTimeOffset.Now;
            // Rounded down to the minute and moved one minute ahead: at 10:30:45 the run time is
            // 10:31:00.
            DateTimeOffset hora = new DateTimeOffset(ahora.Year, ahora.Month, ahora.Day, ahora.Hour, ahora.Minute, 0, ahora.Offset).AddMinutes(1);
            string codigo = Codigo("S");
            // A daily schedule every 1 day starting today, with the run time checked, so it fires
            // at that time.
            int idSchedule = (int)Enviar("api/kernel/queue/schedules/update", new JObject
            {
                ["code"] = codigo, ["idCompany"] = 1, ["idBranch"] = 1, ["nombre"] = "Crédito " + codigo, ["frecuencia"] = "D", ["intervaloFrecuencia"] = 1,
                ["fechaIni"] = ahora.Date, ["evaluarHoraEjecucion"] = true, ["horaEjecucion"] = hora
            })["identity"];
            try
            {
                // Schedules are linked to job sources by SQL rows in dbo.JobSchedules, one per
                // source tag.
                foreach (string tag in new[] { "CREDIT_DEUDORES_BLOCK", "CREDIT_EDO_CTA_FOTO" })
                    Sql("INSERT INTO dbo.JobSchedules (IdSchedule, IdJobOrigen) VALUES (@IdSchedule, @IdJobOrigen)", ("@IdSchedule", idSchedule),
                        ("@IdJobOrigen", (int)Leer("api/kernel/queue/job-sources/get-detail-code?idBranch=0&code=" + tag)["identity"]));
                // Each tag's job list is searched in the window around the run time, and each job
                // must complete.
                foreach (string tag in new[] { "CREDIT_DEUDORES_BLOCK", "CREDIT_EDO_CTA_FOTO" })
                    TrabajoCompleto("api/kernel/queue/job-sources/job-list-tag?sourceTag=" + tag + Periodo(hora), tag);
            }
            finally
            {
                // Cleanup runs even when a wait fails: the schedule and the credit company record
                // of company 1 are deleted.
                client.DeleteAsync("api/kernel/queue/schedules/delete?itemID=" + idSchedule).Wait();
                client.DeleteAsync(Credito + "empresas/delete?itemID=1").Wait();
            }

            string bloqueados = Credito + "deudores/load-bloqueados?idEmpresa=1&fecha=" + DateTime.Today.ToString("yyyy-MM-dd");
            // The load-bloqueados endpoint takes the company and today's date.
            Assert.Contains((JArray)Leer(bloqueados), d => (int)d["id"] == deudor);
            // The photograph row for today must hold the saldo of 100 of the overdue cuenta por
            // cobrar.
            Assert.Equal(100m, Convert.ToDecimal(Escalar("SELECT Saldo FROM Credit.EstadosCuentaFotografia WHERE IdCuentaPorCobrarTit = @Id AND Fecha = @Fecha",
                ("@Id", cxc), ("@Fecha", DateTime.Today))));

            // Unblocking takes the deudor and the date; the next read must no longer list it.
            Enviar(Credito + "deudores/desbloquear?IdDeudor=" + deudor + "&Fecha=" + DateTime.Today.ToString("yyyy-MM-dd"), null);
            Assert.DoesNotContain((JArray)Leer(bloqueados), d => (int)d["id"] == deudor);
        }

        /// <summary>
        /// Los trabajos internos (JobCierreCredito, JobPrestamosAfectaciones; su Enqueue no se programa) se ejecutan desde
        /// la cola con un origen dado de alta por la API: el cierre de la sucursal guarda el saldo del deudor; sin
        /// afectaciones pendientes, el de préstamos termina sin notas.
        /// </summary>
        [Fact]
        public void Credito_CierreYPrestamosSeEjecutanDesdeLaCola()
        {
            var (deudor, _, _) = Cartera(0);
            CuentaPorCobrar(deudor, "1900-01-01T00:00:00", true);
            // The credit assembly's id is borrowed from the source of the account-statement
            // photograph job, so the new sources load their classes from it.
            int ensamblado = (int)Leer("api/kernel/queue/job-sources/get-detail-code?idBranch=0&code=CREDIT_EDO_CTA_FOTO")["idEnsamblado"];
            // Each pair is a class name and the parameter string written to its queue row: "1" for
            // the closing job and empty for the loan job.
            foreach (var (clase, parametros) in new[] { ("Miratix.Business.Credito.Jobs.JobCierreCredito", "1"), ("Miratix.Business.Credito.JobPrestamosAfectaciones", "") })
            {
                // Each run creates a new job source naming the class, so the queue can run jobs
                // that have no schedule.
                JObject origen = Alta("api/kernel/queue/job-sources/", new JObject { ["nombre"] = clase, ["idEnsamblado"] = ensamblado, ["clase"] = clase });
                DateTimeOffset ahora = DateTimeOffset.Now;
                // The queue row is inserted by SQL with the class name as reference; the queue
                // picks it up on its next pass.
                Sql("INSERT INTO dbo.JobQueue (IdJobOrigen, Referencia, Parametros) VALUES (@IdJobOrigen, @Referencia, @Parametros)",
                    ("@IdJobOrigen", (int)origen["identity"]), ("@Referencia", clase), ("@Parametros", parametros));
                // The time is taken before the insert, so the window from a minute earlier to ten
                // minutes later contains the new job.
                TrabajoCompleto("api/kernel/queue/job-sources/job-list-id?idJobOrigen=" + origen["identity"] + Periodo(ahora), clase);
            }
            // After the closing job, today's closing row for branch 1 and this deudor must hold
            // the saldo of 100.
            Assert.Equal(100m, Convert.ToDecimal(Escalar("SELECT Saldo FROM Credit.CierresCreditos WHERE IdSucursal = 1 AND IdDeudor = @IdDeudor AND Fecha = @Fecha",
                ("@IdDeudor", deudor), ("@Fecha", DateTime.Today))));
        }
    }
}
