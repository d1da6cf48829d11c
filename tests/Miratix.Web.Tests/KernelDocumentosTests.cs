/*
 * Drives kernel documents two ways: a movement document through MovimientoFacade, and document
 * types and budget-cost documents over HTTP. The constructor logs in once per test instance
 * through the shared host and keeps both the client and the session Guid. Facade calls pass that
 * Guid explicitly, while HTTP calls rely on the header Entrar put on the client. Each test makes
 * its own rows, with Guid-based text or codes, so it can find them again among whatever the shared
 * database already holds.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Tests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Miratix.Web.Tests
{
    /// <summary>
    /// Documentos y flujo de trabajo del kernel (esquema Documents) con el documento de ejemplo de 013:
    /// MovimientoFacade usado como lo usaría un llamador, con la sesión de un usuario que entró por la API; y lo que
    /// DocumentService da a todo controlador de documento (clonar), por HTTP.
    /// </summary>
    [Collection("Host")]
    public class KernelDocumentosTests
    {
        /// <summary>
        /// Session Guid taken from the login header; every facade method here receives it as its
        /// first argument.
        /// </summary>
        private readonly Guid sesion;
        private readonly HttpClient client;

        public KernelDocumentosTests(MiratixHost host)
        {
            client = host.Entrar();
            // Reads the first value of the Miratix-sessionID default header that Entrar added;
            // Guid.Parse throws on anything else, failing the test at construction.
            sesion = Guid.Parse(client.DefaultRequestHeaders.GetValues("Miratix-sessionID").First());
        }

        /// <summary>
        /// Sends one request and parses the body as a JSON object; it asserts both a success status
        /// and a non-empty body, so it only suits endpoints that answer with an object. The failure
        /// message carries method, route and body.
        /// </summary>
        private JObject Pedir(HttpMethod metodo, string ruta, JToken cuerpo = null)
        {
            var solicitud = new HttpRequestMessage(metodo, ruta);
            if (cuerpo != null)
                solicitud.Content = new StringContent(cuerpo.ToString(), Encoding.UTF8, "application/json");
            // .Result blocks synchronously on each async call.
            HttpResponseMessage r = client.SendAsync(solicitud).Result;
            string texto = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode && texto != string.Empty, metodo + " " + ruta + ": " + texto);
            return JObject.Parse(texto);
        }

        /// <summary>
        /// Builds a draft through the facade with branch 1, warehouse ALM1 and two lines, A-1 and
        /// A-2, each 3 PZA, then returns what Update gives back, which carries the new identity.
        /// Every call makes a new document.
        /// </summary>
        private MovimientoInfo Nuevo(MovimientoFacade facade, string concepto)
        {
            MovimientoInfo mov = facade.Create(sesion);
            mov.IdSucursal = 1;
            mov.Almacen = "ALM1";
            mov.Concepto = concepto;
            foreach (string articulo in new[] { "A-1", "A-2" })
            {
                var renglon = new MovimientoDetail { Articulo = articulo, Unidad = "PZA", Cantidad = 3 };
                // Each line is marked added before it goes into Details; the read-back in the
                // first test expects both lines, in insertion order.
                renglon.SetAdded();
                mov.Details.Add(renglon);
            }
            return facade.Update(sesion, mov);
        }

        [Fact]
        public void MovimientoSeCreaGuardaLeeYBusca()
        {
            var facade = new MovimientoFacade();
            // A 32-hex-digit Guid makes the concept unique to this document, so the search row can
            // be compared with it.
            MovimientoInfo guardado = Nuevo(facade, "Entrada de prueba " + Guid.NewGuid().ToString("N"));

            int tipo = facade.GetDocumentType(sesion).Identity;
            // The saved identity must be 18 characters, and the type, branch and date helpers on
            // the info must match the facade's type, the branch set in Nuevo and FechaSys.
            Assert.Equal(18, guardado.Identity.Length);
            Assert.Equal(tipo, guardado.GetDocumentType());
            Assert.Equal(1, guardado.GetDocumentBranch());
            Assert.Equal(guardado.FechaSys, guardado.GetDocumentDate());

            MovimientoInfo leido = facade.GetDetail(sesion, guardado.Identity);
            Assert.Equal("ALM1", leido.Almacen);
            // A freshly saved document has status 1, which the search shows as "Borrador".
            Assert.Equal(1, leido.Status);
            Assert.Equal(new[] { "A-1", "A-2" }, leido.Details.Select(d => d.Articulo).ToArray());

            var condiciones = new SearchConditionCollection();
            // Empty conditions and sort order list branch 1; Single then demands exactly one row
            // with this ID, so a missing or duplicated row fails the test.
            DataTable filas = facade.Search(sesion, 1, condiciones, new SortOrderCollection());
            DataRow fila = filas.Rows.Cast<DataRow>().Single(r => r["ID"].ToString() == guardado.Identity);
            Assert.Equal(leido.Concepto, fila["Concepto"]);
            Assert.Equal("Borrador", fila["Estatus"]);
        }

        /// <summary>
        /// Avanza por los pasos del tipo INV_ENT (pila de llamadas e historial) y regresa; sin pasos atrás se cancela.
        /// </summary>
        [Fact]
        public void FlujoAvanzaRegresaYCancela()
        {
            var facade = new MovimientoFacade();
            string id = Nuevo(facade, "Flujo").Identity;
            DocumentTypeInfo tipo = facade.GetDocumentType(sesion);
            // The type is expected to have three steps in this order, starting at CAPTURA.
            Assert.Equal(new[] { "CAPTURA", "AUTORIZA", "APLICA" }, tipo.WorkflowSteps.Select(s => s.Tag).ToArray());
            Assert.Equal("CAPTURA", tipo.StartStep.Tag);

            // Two NextStep calls, with 1 and then 2 as the third argument, leave status 2 at
            // AUTORIZA; repeating the second call from there must throw BusinessException.
            facade.NextStep(sesion, id, 1, new JObject());
            facade.NextStep(sesion, id, 2, new JObject());
            MovimientoInfo mov = facade.GetDetail(sesion, id);
            Assert.Equal(2, mov.Status);
            Assert.Equal("AUTORIZA", mov.CurrentStep.Tag);
            Assert.Throws<BusinessException>(() => facade.NextStep(sesion, id, 2, new JObject()));

            // One PreviousStep returns to CAPTURA; the history then lists step ids 1, 2, 2 in
            // order.
            facade.PreviousStep(sesion, id);
            Assert.Equal("CAPTURA", facade.GetDetail(sesion, id).CurrentStep.Tag);
            var historial = new DocumentTypeFacade().LoadWorkflowHistory(sesion, id);
            Assert.Equal(new[] { 1, 2, 2 }, historial.Select(h => h.IdWorkflowStep).ToArray());

            // A second PreviousStep from the start step has no step behind it, so the document
            // ends cancelled, with status 0 and current step id 0.
            facade.PreviousStep(sesion, id);
            mov = facade.GetDetail(sesion, id);
            Assert.Equal(0, mov.Status);
            Assert.Equal(0, mov.CurrentStep.IdWorkflowStep);
        }

        /// <summary>
        /// El flujo de un tipo de documento se guarda otra vez con sólo el último paso cambiado: el primero, sin cambios,
        /// conserva su opción y su actividad.
        /// </summary>
        [Fact]
        public void Flujo_GuardarOtraVezConservaOpcionesYActividadesDePasosSinCambios()
        {
            const string Ruta = "api/business/document-type/";
            // A new document type is made from the create template, with a random "TF" code and
            // one added activity, REVISAR; update's answer supplies the identity and the saved
            // activity id used below.
            JObject tipo = Pedir(HttpMethod.Get, Ruta + "create");
            tipo["code"] = "TF" + Guid.NewGuid().ToString("N").Substring(0, 6);
            tipo["nombre"] = "Tipo con flujo";
            tipo["idCompany"] = 1;
            tipo["idBranch"] = 1;
            tipo["activities"] = new JArray(new JObject { ["state"] = "ADDED", ["tag"] = "REVISAR", ["descripcion"] = "Revisar" });
            tipo = Pedir(HttpMethod.Post, Ruta + "update", tipo);
            int id = (int)tipo["identity"];
            // forma builds an 80x40 rectangle at the given x and y 0; it is used for the step
            // shapes and the options shape.
            Func<int, JObject> forma = x => new JObject { ["type"] = "R", ["position"] = new JObject { ["x"] = x, ["y"] = 0 }, ["size"] = new JObject { ["width"] = 80, ["height"] = 40 } };
            // Two added steps: CAPTURA, with option ENVIAR leading to step 2 and the REVISAR
            // activity referenced by its saved id, and CERRADO, with no options.
            var pasos = new JArray(
                new JObject { ["state"] = "ADDED", ["idWorkflowStep"] = 1, ["tag"] = "CAPTURA", ["hasOptions"] = true, ["stepShape"] = forma(0), ["optionsShape"] = forma(50),
                    ["options"] = new JArray(new JObject { ["tag"] = "ENVIAR", ["text"] = "Enviar", ["nextStep"] = new JObject { ["idWorkflowStep"] = 2 } }),
                    ["activities"] = new JArray(new JObject { ["id"] = tipo["activities"][0]["id"] }) },
                new JObject { ["state"] = "ADDED", ["idWorkflowStep"] = 2, ["tag"] = "CERRADO", ["stepShape"] = forma(100), ["options"] = new JArray() });
            // Posts the steps with the type id in the query; the body must be literally "true",
            // which checks more than the status alone.
            Action<JToken> guardarFlujo = flujo =>
            {
                HttpResponseMessage r = client.PostAsync(Ruta + "save-workflow?idTipoDocumento=" + id, new StringContent(flujo.ToString(), Encoding.UTF8, "application/json")).Result;
                Assert.Equal("true", r.Content.ReadAsStringAsync().Result);
            };
            guardarFlujo(pasos);

            // The second save sends back exactly what was read, marking only the second step
            // MODIFIED with a new statusText; the first step keeps whatever state the read
            // returned.
            JToken leidos = Pedir(HttpMethod.Get, Ruta + "get-detail-id?itemID=" + id)["workflowSteps"];
            leidos[1]["state"] = "MODIFIED";
            leidos[1]["statusText"] = "Cerrado";
            guardarFlujo(leidos);

            // After a re-read, the second step has its text and the first still has exactly one
            // option and one activity; Single fails if the save dropped or duplicated them.
            leidos = Pedir(HttpMethod.Get, Ruta + "get-detail-id?itemID=" + id)["workflowSteps"];
            Assert.Equal("Cerrado", (string)leidos[1]["statusText"]);
            Assert.Equal("ENVIAR", (string)leidos[0]["options"].Single()["tag"]);
            Assert.Equal("REVISAR", (string)leidos[0]["activities"].Single()["tag"]);
        }

        /// <summary>
        /// Un documento guardado con dos renglones (costo presupuestal, con fechas en el encabezado y en los renglones) se
        /// clona: vuelve como borrador nuevo con el encabezado y los renglones del original, y al guardarlo por update queda
        /// otro documento con los mismos renglones.
        /// </summary>
        [Fact]
        public void Clonar_DaUnBorradorNuevoQueSeGuardaConLosMismosRenglones()
        {
            const string Ruta = "api/compras/costos-presupuestos/";
            // The create template is filled with branch 1, unique observations, a header date and
            // two added lines, each with category, amount and due date.
            JObject doc = Pedir(HttpMethod.Get, Ruta + "create");
            string observaciones = "Original " + Guid.NewGuid().ToString("N");
            doc["idSucursal"] = 1;
            doc["observaciones"] = observaciones;
            doc["fechaDocumentoRef"] = "2026-01-10T00:00:00";
            doc["details"] = new JArray(
                new JObject { ["State"] = "ADDED", ["idCategoriaPresupuestal"] = 1, ["importe"] = 10.5m, ["fechaCuentaPorPagar"] = "2026-01-12T00:00:00" },
                new JObject { ["State"] = "ADDED", ["idCategoriaPresupuestal"] = 2, ["importe"] = 20m, ["fechaCuentaPorPagar"] = "2026-01-13T00:00:00" });
            JObject original = Pedir(HttpMethod.Post, Ruta + "update", doc);
            // Flattens each line to "category|amount|yyyy-MM-dd"; the invariant culture keeps the
            // decimal point a dot whatever the machine's culture, giving for example "1|10.5|…".
            Func<JObject, string[]> renglones = d => d["details"].Select(r => (int)r["idCategoriaPresupuestal"] + "|" + ((decimal)r["importe"]).ToString(CultureInfo.InvariantCulture) + "|" +
                ((DateTime)r["fechaCuentaPorPagar"]).ToString("yyyy-MM-dd")).ToArray();
            Assert.Equal(new[] { "1|10.5|2026-01-12", "2|20|2026-01-13" }, renglones(original));

            // The clone has an empty identity, status 1, the original header and the same lines,
            // each in state ADDED, so update stores them as new lines.
            JObject clon = Pedir(HttpMethod.Get, Ruta + "clone?originalID=" + (string)original["identity"]);
            Assert.Equal(string.Empty, (string)clon["identity"]);
            Assert.Equal(1, (int)clon["status"]);
            Assert.Equal(observaciones, (string)clon["observaciones"]);
            Assert.Equal(new DateTime(2026, 1, 10), (DateTime)clon["fechaDocumentoRef"]);
            Assert.Equal(renglones(original), renglones(clon));
            Assert.All(clon["details"], r => Assert.Equal("ADDED", (string)r["state"]));

            // Saving the clone gives a different identity with the same lines, and re-reading the
            // original shows its own two lines still unchanged.
            JObject copia = Pedir(HttpMethod.Post, Ruta + "update", clon);
            Assert.NotEqual((string)original["identity"], (string)copia["identity"]);
            Assert.Equal(observaciones, (string)copia["observaciones"]);
            Assert.Equal(renglones(original), renglones(copia));
            Assert.Equal(renglones(original), renglones(Pedir(HttpMethod.Get, Ruta + "get-detail?documentID=" + (string)original["identity"])));
        }
    }
}
