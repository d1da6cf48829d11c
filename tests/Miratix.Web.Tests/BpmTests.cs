/*
 * Exercises the kernel BPM HTTP endpoints end to end through a client from the shared host
 * fixture, one request at a time. Pedir builds and sends each request. Ok and Error then assert
 * either success or a 400 and unwrap the JSON. Guardar starts from a catalog's create template,
 * merges the test data and posts it; Documento, Campo, Tipo and Flujo build on it to assemble a
 * document with a version, a field tree and a three-step workflow. Each test chains its calls,
 * feeding identities and folios returned by earlier requests into later routes, so the order of
 * steps inside a test matters.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Miratix.Web.Tests
{
    /// <summary>
    /// BPM del kernel (api/kernel/bpm/*) por HTTP: catálogos y jerarquías del diseñador, un documento llevado por su
    /// flujo (versión, campos, instancia guardada, paso siguiente y anterior), datasets y controles de formulario.
    /// </summary>
    [Collection("Host")]
    public class BpmTests : IDisposable
    {
        /// <summary>
        /// Prefix that Pedir puts before every relative route, so helpers and tests pass only the
        /// part after "api/kernel/bpm/".
        /// </summary>
        private const string Bpm = "api/kernel/bpm/";
        private readonly HttpClient client;
        /// <summary>
        /// First six hex characters of a fresh GUID, upper-cased, appended to every code a test
        /// creates so that codes such as "PED" + suffix stay unique. Uniqueness matters for
        /// code-keyed checks like the duplicate-code error and the single search hit. xUnit builds
        /// a new instance per test, so each test gets its own suffix.
        /// </summary>
        private readonly string sufijo = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();

        /// <summary>
        /// The "Host" collection shares one MiratixHost across these tests; Entrar supplies the
        /// client that every request goes through, and Dispose releases it.
        /// </summary>
        public BpmTests(MiratixHost host)
        {
            client = host.Entrar();
        }

        public void Dispose()
        {
            client.Dispose();
        }

        /// <summary>
        /// Blocks on SendAsync with .Result, so every call is synchronous. A body is attached only
        /// when given, serialized from the JToken as UTF-8 JSON; GET and DELETE calls pass none.
        /// </summary>
        private HttpResponseMessage Pedir(HttpMethod metodo, string ruta, JToken cuerpo = null)
        {
            var m = new HttpRequestMessage(metodo, Bpm + ruta);
            if (cuerpo != null)
                m.Content = new StringContent(cuerpo.ToString(), Encoding.UTF8, "application/json");
            return client.SendAsync(m).Result;
        }

        /// <summary>
        /// Reads the body before asserting so a failure message carries the route plus the server's
        /// text. An empty body returns null, so only routes known to answer with content should be
        /// indexed by the caller.
        /// </summary>
        private JToken Ok(HttpMethod metodo, string ruta, JToken cuerpo = null)
        {
            HttpResponseMessage r = Pedir(metodo, ruta, cuerpo);
            string texto = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, ruta + ": " + texto);
            return texto == string.Empty ? null : JToken.Parse(texto);
        }

        /// <summary>
        /// Requires exactly 400 Bad Request, then parses the body as a JSON object and returns its
        /// "error" string; tests match fragments of it with Assert.Contains.
        /// </summary>
        private string Error(HttpMethod metodo, string ruta, JToken cuerpo = null)
        {
            HttpResponseMessage r = Pedir(metodo, ruta, cuerpo);
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            return (string)JObject.Parse(r.Content.ReadAsStringAsync().Result)["error"];
        }

        /// <summary>
        /// Fetching the create template first gives the update request every property the catalog
        /// expects, and Merge then overlays the test's values. Company and branch are set to 1
        /// after the merge, so datos cannot override them. The update response is returned so
        /// callers can read "identity".
        /// </summary>
        private JObject Guardar(string catalogo, JObject datos)
        {
            var info = (JObject)Ok(HttpMethod.Get, catalogo + "/create");
            info.Merge(datos);
            info["idCompany"] = 1;
            info["idBranch"] = 1;
            return (JObject)Ok(HttpMethod.Post, catalogo + "/update", info);
        }

        /// <summary>
        /// Creates a field node under padre, using 0 for a root node. The empty code, xmlTag equal
        /// to the name and version 1 are fixed. Complex or collection nodes keep tipo 0 unless a
        /// data type id is passed. Version 1 is the one Documento's save-version call produces, as
        /// Version_LaActivaEsLaUltimaLiberada confirms.
        /// </summary>
        private int Campo(int doc, string nombre, int padre, int tipo = 0, bool complejo = false, bool coleccion = false, int orden = 1)
        {
            return (int)Guardar("campos", new JObject
            {
                ["code"] = "", ["nombre"] = nombre, ["xmlTag"] = nombre, ["idPadre"] = padre, ["idDocumento"] = doc, ["version"] = 1,
                ["idTipoDato"] = tipo, ["complexType"] = complejo, ["coleccion"] = coleccion, ["orden"] = orden
            })["identity"];
        }

        private int Documento(string codigo, string fecha = "2020-01-01T00:00:00")
        {
            int doc = (int)Guardar("documentos", new JObject { ["code"] = codigo + sufijo, ["nombre"] = "Pedido" })["identity"];
            var forma = new JObject { ["id"] = 0, ["state"] = "ADDED", ["type"] = "basic.Rect", ["position"] = new JObject { ["x"] = 0, ["y"] = 0 },
                ["size"] = new JObject { ["width"] = 80, ["height"] = 40 } };
            Ok(HttpMethod.Post, "documentos/save-version?idDocumento=" + doc, new JObject
            {
                ["version"] = 0, ["fecha"] = fecha, ["claseBusiness"] = "", ["startShape"] = forma,
                ["columns"] = new JArray(new JObject { ["state"] = "ADDED", ["headerText"] = "Cliente", ["fieldName"] = "Cliente", ["xmlPath"] = "Pedido/@Cliente" })
            });
            return doc;
        }

        /// <summary>
        /// An 80×40 rectangle at (x, 0); id 0 with state ADDED marks it as a new shape for the
        /// server.
        /// </summary>
        private static JObject Forma(int x)
        {
            return new JObject { ["id"] = 0, ["state"] = "ADDED", ["type"] = "basic.Rect",
                ["position"] = new JObject { ["x"] = x, ["y"] = 0 }, ["size"] = new JObject { ["width"] = 80, ["height"] = 40 } };
        }

        /// <summary>
        /// Builds CAPTURA, REVISION and CERRADO with client-side numbers 1–3. Each nextStep points
        /// at number n + 1; only step 1 is the start and only step 3 the end, and shapes sit at x =
        /// 100, 200, 300. After saving, the workflow is reloaded so callers work with the server's
        /// form, including real "id" values.
        /// </summary>
        private JToken Flujo(int doc, bool conOpciones = false)
        {
            var pasos = new JArray();
            foreach (var (n, tag) in new[] { (1, "CAPTURA"), (2, "REVISION"), (3, "CERRADO") })
                pasos.Add(new JObject
                {
                    ["state"] = "ADDED", ["idWorkflowStep"] = n, ["tag"] = tag, ["statusText"] = tag, ["order"] = n, ["isStart"] = n == 1,
                    ["isEnd"] = n == 3, ["nextStep"] = n < 3 ? new JObject { ["idWorkflowStep"] = n + 1 } : null, ["options"] = new JArray(),
                    ["stepShape"] = Forma(n * 100)
                });
            if (conOpciones)
            {
                // REVISION aprueba hacia CERRADO o rechaza hacia CAPTURA.
                pasos[1]["hasOptions"] = true;
                // The options shape sits at x = 250, between REVISION (200) and CERRADO (300).
                pasos[1]["optionsShape"] = Forma(250);
                pasos[1]["options"] = new JArray(new JObject { ["tag"] = "APROBAR", ["text"] = "Aprobar", ["nextStep"] = new JObject { ["idWorkflowStep"] = 3 } },
                                                 new JObject { ["tag"] = "RECHAZAR", ["text"] = "Rechazar", ["nextStep"] = new JObject { ["idWorkflowStep"] = 1 } });
            }
            // Save and load both address version 1 of the document, the version Documento created.
            Assert.True((bool)Ok(HttpMethod.Post, "workflow/save-workflow?idDocumento=" + doc + "&version=1", pasos));
            return Ok(HttpMethod.Get, "workflow/load-workflow?idDocumento=" + doc + "&version=1");
        }

        /// <summary>
        /// Code "TD" + tag + suffix lets one test create both STRING and DECIMAL types without
        /// clashing.
        /// </summary>
        private int Tipo(string tag)
        {
            return (int)Guardar("tiposdato", new JObject { ["code"] = "TD" + tag + sufijo, ["nombre"] = tag, ["tag"] = tag })["identity"];
        }

        /// <summary>
        /// The same minimal payload runs the full lifecycle for seven catalogs: create, read,
        /// keyword search, structured search, deactivate, delete and not-found.
        /// </summary>
        [Theory]
        [InlineData("tiposdato"), InlineData("controles"), InlineData("documentos"), InlineData("datasets"), InlineData("formularios"),
         InlineData("campos"), InlineData("contenedores")]
        public void Catalogo_IdaYVuelta(string catalogo)
        {
            string codigo = "B" + sufijo;
            int id = (int)Guardar(catalogo, new JObject { ["code"] = codigo, ["nombre"] = "Nombre " + codigo, ["tag"] = "TAG" })["identity"];

            Assert.Equal("Nombre " + codigo, (string)Ok(HttpMethod.Get, catalogo + "/get-detail-id?itemID=" + id)["nombre"]);
            Assert.Contains(Ok(HttpMethod.Get, catalogo + "/search-keyword?idBranch=1&keyword=" + codigo), f => (int)f["id"] == id);
            var condicion = new JObject { ["field"] = "Codigo", ["operator"] = "=", ["value"] = codigo, ["valueType"] = "string" };
            // The structured search filters Codigo = code; Single also checks that the unique
            // suffix leaves exactly one row.
            JToken hallados = Ok(HttpMethod.Post, catalogo + "/search?idBranch=1", new JObject { ["conditions"] = new JArray(condicion) })["rows"];
            Assert.Equal(id, (int)hallados.Single()["id"]);
            // After deactivation, get-detail must report active false. After deletion, get-detail
            // must fail with 400 and the not-found message.
            Ok(HttpMethod.Post, catalogo + "/change-status?itemID=" + id + "&active=false");
            Assert.False((bool)Ok(HttpMethod.Get, catalogo + "/get-detail-id?itemID=" + id)["active"]);
            Ok(HttpMethod.Delete, catalogo + "/delete?itemID=" + id);
            Assert.Contains("No se encontró el elemento", Error(HttpMethod.Get, catalogo + "/get-detail-id?itemID=" + id));
        }

        [Fact]
        public void Documento_CodigoRepetidoYBorradoConVersiones()
        {
            // Documento already saved a version, so the delete at the end is expected to be
            // refused for existing references. First, a second update reusing the same code is
            // expected to be rejected.
            int doc = Documento("DUP");

            Assert.Contains("Ya existe un elemento con el mismo código.", Error(HttpMethod.Post, "documentos/update",
                new JObject { ["code"] = "DUP" + sufijo, ["nombre"] = "Otro", ["idCompany"] = 1, ["idBranch"] = 1 }));
            Assert.Contains("ya tiene referencias", Error(HttpMethod.Delete, "documentos/delete?itemID=" + doc));
        }

        [Fact]
        public void Documento_RecorreSuFlujo()
        {
            // Builds the tree Pedido { Cliente: text, Total: decimal, Lineas [collection] { Linea
            // { Producto: text } } }.
            int doc = Documento("PED");
            int texto = Tipo("STRING"), numero = Tipo("DECIMAL");
            int pedido = Campo(doc, "Pedido", 0, complejo: true);
            Campo(doc, "Cliente", pedido, texto);
            Campo(doc, "Total", pedido, numero, orden: 2);
            int lineas = Campo(doc, "Lineas", pedido, complejo: true, coleccion: true, orden: 3);
            Campo(doc, "Producto", Campo(doc, "Linea", lineas, complejo: true), texto);
            JToken flujo = Flujo(doc);
            // The first step is CAPTURA, and the reload resolves its nextStep down to the tag. The
            // REVISION server id is kept for next-step.
            Assert.Equal("REVISION", (string)flujo[0]["nextStep"]["tag"]);
            int revision = (int)flujo.Single(p => (string)p["tag"] == "REVISION")["id"];

            // A new instance starts at CAPTURA. Its contenidoJson already holds a Pedido object,
            // which the test fills with a client and a two-item Lineas array.
            JObject nueva = (JObject)Ok(HttpMethod.Get, "documentos/create-instance-json?idDocumento=" + doc + "&version=1");
            Assert.Equal("CAPTURA", (string)nueva["currentStep"]["tag"]);
            nueva["contenidoJson"]["Pedido"]["Cliente"] = "ACME";
            nueva["contenidoJson"]["Pedido"]["Lineas"] = new JArray(new JObject { ["Producto"] = "Tornillo" }, new JObject { ["Producto"] = "Tuerca" });
            JObject guardada = (JObject)Ok(HttpMethod.Post, "documentos/save-instance-json", nueva);
            string folio = (string)guardada["folio"];
            // The folio is the document code, a hyphen and a six-digit sequence: the first
            // instance gets 000001 and the second, at the end of this test, 000002.
            Assert.Equal("PED" + sufijo + "-000001", folio);
            Assert.Equal("BORRADOR", (string)guardada["status"]);

            JObject cargada = (JObject)Ok(HttpMethod.Get, "documentos/load-instance-json?folio=" + folio);
            Assert.Equal("CAPTURA", (string)cargada["currentStep"]["tag"]);
            Assert.Equal("Tuerca", (string)cargada["contenidoJson"]["Pedido"]["Lineas"][1]["Producto"]);
            // next-step receives the loaded instance plus the target step id. After moving to
            // REVISION, the reloaded instance is expected to be ACTIVO and to report hasStartStep.
            JObject siguiente = (JObject)Ok(HttpMethod.Post, "documentos/next-step?idNextStep=" + revision, cargada);
            Assert.Equal("REVISION", (string)siguiente["currentStep"]["tag"]);
            cargada = (JObject)Ok(HttpMethod.Get, "documentos/load-instance-json?folio=" + folio);
            Assert.Equal("ACTIVO", (string)cargada["status"]);
            Assert.True((bool)cargada["hasStartStep"]);

            // The 2020–2099 window covers the saved instance. Its "cliente" comes from the
            // version's Cliente column, and "workflowStep" reflects the move to REVISION.
            JToken periodo = Ok(HttpMethod.Get, "documentos/instance-list?fechaInicial=2020-01-01&fechaFinal=2099-01-01&idDocumento=" + doc);
            Assert.Equal("ACME", (string)periodo.Single()["cliente"]);
            Assert.Equal("REVISION", (string)periodo.Single()["workflowStep"]);
            Assert.Equal(folio, (string)Ok(HttpMethod.Get, "documentos/load-asignados?idDocumento=" + doc + "&idUsuarioAsignado=2").Single()["folio"]);

            // Going back returns to CAPTURA with status BORRADOR. A second previous-step from the
            // start step is expected to fail with 400.
            JObject anterior = (JObject)Ok(HttpMethod.Get, "documentos/previous-step?folio=" + folio);
            Assert.Equal("CAPTURA", (string)anterior["currentStep"]["tag"]);
            Assert.Equal("BORRADOR", (string)anterior["status"]);
            Assert.Contains("Error al regresar al paso anterior.", Error(HttpMethod.Get, "documentos/previous-step?folio=" + folio));

            JObject otra = (JObject)Ok(HttpMethod.Get, "documentos/create-instance-json?idDocumento=" + doc + "&version=1");
            Assert.Equal("PED" + sufijo + "-000002", (string)Ok(HttpMethod.Post, "documentos/save-instance-json", otra)["folio"]);
        }

        [Fact]
        public void Flujo_GuardarOtraVezConservaLasOpcionesDeLosPasosSinCambios()
        {
            int doc = Documento("OPC");
            // With options, REVISION (index 1) loads with two options.
            JToken flujo = Flujo(doc, conOpciones: true);
            Assert.Equal(2, flujo[1]["options"].Count());

            // Only CERRADO is marked MODIFIED, with a new status text and duration. REVISION goes
            // back exactly as loaded, so the reload must still show both of its options. Tags are
            // sorted before comparing because their order is not asserted.
            flujo[2]["state"] = "MODIFIED";
            flujo[2]["statusText"] = "TERMINADO";
            flujo[2]["duracion"] = 1.5m;
            Assert.True((bool)Ok(HttpMethod.Post, "workflow/save-workflow?idDocumento=" + doc + "&version=1", flujo));

            JToken leido = Ok(HttpMethod.Get, "workflow/load-workflow?idDocumento=" + doc + "&version=1");
            Assert.Equal("TERMINADO", (string)leido[2]["statusText"]);
            Assert.Equal(1.5m, (decimal)leido[2]["duracion"]);
            Assert.Equal(new[] { "APROBAR", "RECHAZAR" }, leido[1]["options"].Select(o => (string)o["tag"]).OrderBy(t => t));
        }

        [Fact]
        public void Campos_RutasDelXmlYDelModelo()
        {
            int doc = Documento("RUT");
            int texto = Tipo("STRING");
            int pedido = Campo(doc, "Pedido", 0, complejo: true);
            int lineas = Campo(doc, "Lineas", pedido, complejo: true, coleccion: true);
            int linea = Campo(doc, "Linea", lineas, complejo: true);
            int nota = Campo(doc, "Nota", pedido, texto, orden: 2);

            // Moves Nota from under Pedido to under Linea at position 1.
            Ok(HttpMethod.Put, "campos/move-node?idNode=" + nota + "&idTargetParent=" + linea + "&order=1");

            JObject leido = (JObject)Ok(HttpMethod.Get, "campos/get-detail-id?itemID=" + nota);
            // xmlPath holds the parent's path, while namedPath adds the node itself. nivel 4
            // counts Pedido, Lineas, Linea and Nota. memberPath is empty for this leaf but
            // "Pedido.Lineas" for the collection node.
            Assert.Equal("Pedido/Lineas/Linea", (string)leido["xmlPath"]);
            Assert.Equal("", (string)leido["memberPath"]);
            Assert.Equal("Pedido/Lineas/Linea/Nota", (string)leido["namedPath"]);
            Assert.Equal(4, (int)leido["nivel"]);
            Assert.Equal("Pedido.Lineas", (string)Ok(HttpMethod.Get, "campos/get-detail-id?itemID=" + lineas)["memberPath"]);
            // The generated empty content keeps only the root object and the collection as an
            // empty array; nothing beneath the collection appears.
            Assert.True(JToken.DeepEquals(JObject.Parse("{'Pedido':{'Lineas':[]}}"), Ok(HttpMethod.Get, "documentos/create-content-json?idDocumento=" + doc + "&version=1")));
        }

        [Fact]
        public void Version_LaActivaEsLaUltimaLiberada()
        {
            int doc = Documento("VER");
            // A second version dated 2099 is not yet in force, so the active version stays 1. The
            // version list is expected as Activa followed by Programada.
            Ok(HttpMethod.Post, "documentos/save-version?idDocumento=" + doc, new JObject
            {
                ["version"] = 0, ["fecha"] = "2099-01-01T00:00:00", ["claseBusiness"] = "", ["columns"] = new JArray(),
                ["startShape"] = new JObject { ["id"] = 0, ["state"] = "ADDED", ["type"] = "basic.Rect",
                    ["position"] = new JObject { ["x"] = 0, ["y"] = 0 }, ["size"] = new JObject { ["width"] = 1, ["height"] = 1 } }
            });

            Assert.Equal(1, (int)Ok(HttpMethod.Get, "documentos/active-version?idDocumento=" + doc)["version"]);
            Assert.Equal(new[] { "Activa", "Programada" }, Ok(HttpMethod.Get, "documentos/versiones?idDocumento=" + doc).Select(v => (string)v["estatus"]));
        }

        [Fact]
        public void Datasets_DeListaSqlYDocumentos()
        {
            // Fixed-list dataset (tipo F) with grouping: Rojo in group 1, Verde in group 2.
            // Posting Agrupador "2" to result must return only Verde.
            int fijo = (int)Guardar("datasets", new JObject
            {
                ["code"] = "DF" + sufijo, ["nombre"] = "Colores", ["tipo"] = "F", ["agrupador"] = true,
                ["valores"] = new JArray(new JObject { ["state"] = "ADDED", ["etiqueta"] = "Rojo", ["valor"] = "R", ["agrupador"] = 1 },
                                         new JObject { ["state"] = "ADDED", ["etiqueta"] = "Verde", ["valor"] = "V", ["agrupador"] = 2 })
            })["identity"];
            Assert.Equal("Verde", (string)Ok(HttpMethod.Post, "datasets/result?idDataset=" + fijo, new JObject { ["Agrupador"] = "2" }).Single()["etiqueta"]);

            // SQL dataset (tipo S) with one declared parameter, Patron. search-entry looks up the
            // row whose Valor is SUC01 under pattern "SUC%". The test expects the host's
            // Sucursales data to label it "Matriz".
            int sql = (int)Guardar("datasets", new JObject
            {
                ["code"] = "DS" + sufijo, ["nombre"] = "Sucursales", ["tipo"] = "S",
                ["expresion"] = "SELECT Codigo AS Valor, Nombre AS Etiqueta FROM dbo.Sucursales WHERE Codigo LIKE @Patron",
                ["parametros"] = new JArray(new JObject { ["state"] = "ADDED", ["nombre"] = "Patron", ["etiqueta"] = "Patrón" })
            })["identity"];
            Assert.Equal("Matriz", (string)Ok(HttpMethod.Post, "datasets/search-entry?idDataset=" + sql + "&valueField=Valor&id=SUC01",
                new JObject { ["Patron"] = "SUC%" })["Etiqueta"]);

            // Entity dataset (tipo E) over instances of a fresh document, with Cliente mapped to
            // "Pedido/@Cliente". Keyword "Blanca" matches "Casa Blanca", and entity_Code carries
            // the instance folio.
            int doc = Documento("DSE");
            Flujo(doc);
            Campo(doc, "Cliente", Campo(doc, "Pedido", 0, complejo: true), Tipo("STRING"));
            JObject nueva = (JObject)Ok(HttpMethod.Get, "documentos/create-instance-json?idDocumento=" + doc + "&version=1");
            nueva["contenidoJson"]["Pedido"]["Cliente"] = "Casa Blanca";
            string folio = (string)Ok(HttpMethod.Post, "documentos/save-instance-json", nueva)["folio"];
            int entidad = (int)Guardar("datasets", new JObject
            {
                ["code"] = "DE" + sufijo, ["nombre"] = "Pedidos", ["tipo"] = "E", ["idDocumento"] = doc, ["version"] = 1,
                ["camposEntidad"] = new JArray(new JObject { ["state"] = "ADDED", ["nombre"] = "Cliente", ["xmlPath"] = "Pedido/@Cliente" })
            })["identity"];
            JToken hallado = Ok(HttpMethod.Post, "datasets/search-dataset?idDataset=" + entidad + "&searchField=Cliente&keyword=Blanca", new JObject());
            Assert.Equal(folio, (string)hallado.Single()["entity_Code"]);

            // A field bound to the fixed dataset through idDataset makes the dataset's delete
            // fail, with the error naming the field's id.
            int color = (int)Guardar("campos", new JObject
            {
                ["code"] = "", ["nombre"] = "Color", ["xmlTag"] = "Color", ["idDocumento"] = doc, ["version"] = 1, ["idDataset"] = fijo
            })["identity"];
            Assert.Contains("ID: " + color, Error(HttpMethod.Delete, "datasets/delete?itemID=" + fijo));
        }

        [Fact]
        public void Formulario_UnCampoSoloUnaVez()
        {
            // Builds a form on document version 1 with one container, then places the Cliente
            // field in it through a TEXTBOX control. Full control and field objects are embedded
            // next to their ids.
            int doc = Documento("FRM");
            int cliente = Campo(doc, "Cliente", Campo(doc, "Pedido", 0, complejo: true), Tipo("STRING"));
            JObject control = Guardar("controles", new JObject { ["code"] = "TB" + sufijo, ["nombre"] = "Caja", ["tag"] = "TEXTBOX" });
            int forma = (int)Guardar("formularios", new JObject { ["code"] = "F" + sufijo, ["nombre"] = "Captura", ["idDocumento"] = doc, ["version"] = 1 })["identity"];
            int cont = (int)Guardar("contenedores", new JObject { ["code"] = "", ["nombre"] = "General", ["idFormulario"] = forma, ["tipo"] = "C", ["tipoContenedor"] = "T" })["identity"];
            var nuevo = new JObject
            {
                ["state"] = "ADDED", ["idContenedor"] = cont, ["idCampo"] = cliente, ["idControl"] = (int)control["identity"], ["control"] = control,
                ["field"] = Ok(HttpMethod.Get, "campos/get-detail-id?itemID=" + cliente)
            };

            // The batch save returns the stored entries, which include the bound field. Saving the
            // same entry again through save-control is expected to be rejected as a duplicate.
            // Deleting the field is refused because the form references it.
            JToken guardados = Ok(HttpMethod.Post, "formularios/save-controls?idFormulario=" + forma, new JArray(nuevo));
            Assert.Equal(cliente, (int)guardados.Single()["idCampo"]);
            Assert.Contains("se encuentra duplicado en el formulario", Error(HttpMethod.Post, "formularios/save-control?idFormulario=" + forma, nuevo));
            Assert.Contains("ya tiene referencias", Error(HttpMethod.Delete, "campos/delete?itemID=" + cliente));
        }
    }
}
