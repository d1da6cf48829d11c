/*
 * Drives the treasury module end to end through a shared web host: a signed-in client posts JSON
 * to the treasury routes, reads documents back, and a few tests open a data connection to read
 * tables or call PagoService directly. The helpers build on each other: Post sends, Enviar, Error
 * and Leer assert on the status, Catalogo and Documento fill the fields every save needs, and
 * Aplicar moves a document to workflow step 2. Catalogos creates a fresh set of beneficiary,
 * checkbook, operation types and payment type for each test, using random codes. The chain tests
 * then carry each saved identity into the next document. Background jobs are awaited by polling
 * for at most 60 seconds.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Miratix.Business.Tesoreria;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Queue;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.Compras.Tests
{
    /// <summary>
    /// Tesorería (012) a través del host: viaje redondo de sus controladores y la mitad de Tesorería de la cadena de
    /// compras: cuenta por pagar → contrarecibo → pago (folio de cheque, texto del cheque) → estado de cuenta bancario
    /// conciliado; los trabajos de impresión de cheques y de fotografía de estados de cuenta.
    /// </summary>
    [Collection("Host")]
    public class TesoreriaTests : IDisposable
    {
        /// <summary>
        /// Prefix for the treasury routes only; routes of other modules (kernel, contabilidad,
        /// compras) are written out in full.
        /// </summary>
        private const string Api = "api/tesoreria/";
        /// <summary>
        /// Kept because the purchases chain test builds its ComprasBase from this same host.
        /// </summary>
        private readonly MiratixHost host;
        private readonly HttpClient client;
        /// <summary>
        /// The session the client signed in with; tests that call BeneficiarioFacade or PagoService
        /// directly pass it so they act within that same session.
        /// </summary>
        private readonly Guid sessionID;

        /// <summary>
        /// The shared host is injected for the "Host" collection; Entrar yields a client that
        /// already carries the session header read below.
        /// </summary>
        public TesoreriaTests(MiratixHost host)
        {
            this.host = host;
            client = host.Entrar();
            sessionID = Guid.Parse(client.DefaultRequestHeaders.GetValues("Miratix-sessionID").First());
        }

        /// <summary>
        /// Disposes only this instance's client; the host is shared across the collection and is
        /// left running.
        /// </summary>
        public void Dispose()
        {
            client.Dispose();
        }

        /// <summary>
        /// Prefix plus the first 8 hex digits of a new Guid, e.g. "T" + "3f2a9c1b" gives
        /// "T3f2a9c1b", so repeated runs do not collide with codes left by earlier runs.
        /// </summary>
        private static string Codigo(string prefijo)
        {
            return prefijo + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// Blocks on Result; the body is the JSON text of the token, sent as UTF-8
        /// application/json.
        /// </summary>
        private HttpResponseMessage Post(string ruta, JToken cuerpo)
        {
            return client.PostAsync(ruta, new StringContent(cuerpo.ToString(), Encoding.UTF8, "application/json")).Result;
        }

        /// <summary>
        /// The body is read before the assert so a failed call reports the server's own text; an
        /// empty body returns null, so callers that index the result depend on the route answering
        /// with JSON.
        /// </summary>
        private JToken Enviar(string ruta, JToken cuerpo)
        {
            HttpResponseMessage r = Post(ruta, cuerpo);
            string respuesta = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, ruta + ": " + respuesta);
            return respuesta.Length == 0 ? null : JToken.Parse(respuesta);
        }

        /// <summary>
        /// Expects a failing status and a JSON body with an "error" property, and returns that
        /// message for the caller to match.
        /// </summary>
        private string Error(string ruta, JToken cuerpo)
        {
            HttpResponseMessage r = Post(ruta, cuerpo);
            Assert.False(r.IsSuccessStatusCode);
            return (string)JObject.Parse(r.Content.ReadAsStringAsync().Result)["error"];
        }

        /// <summary>
        /// Unlike Enviar, an empty successful body is not allowed here: JToken.Parse would throw on
        /// it.
        /// </summary>
        private JToken Leer(string ruta)
        {
            HttpResponseMessage r = client.GetAsync(ruta).Result;
            string cuerpo = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, ruta + ": " + cuerpo);
            return JToken.Parse(cuerpo);
        }

        /// <summary>
        /// Keeps a code the caller already set (the ?? only fills a missing one), forces company
        /// and branch 1, and returns the new "identity" as an int.
        /// </summary>
        private int Catalogo(string ruta, JObject info)
        {
            info["code"] = info["code"] ?? Codigo("T");
            info["idCompany"] = 1;
            info["idBranch"] = 1;
            return (int)Enviar(Api + ruta + "/update", info)["identity"];
        }

        /// <summary>
        /// Marks a row as new by giving it id 0 and state ADDED; it changes the same object it
        /// returns.
        /// </summary>
        private static JObject Renglon(JObject renglon)
        {
            renglon["id"] = 0;
            renglon["state"] = "ADDED";
            return renglon;
        }

        /// <summary>
        /// An empty identity makes update create a new document; status 1 and branch 1 are set on
        /// every document, and each row passes through Renglon first.
        /// </summary>
        private JObject Documento(string ruta, JObject doc, params JObject[] renglones)
        {
            doc["identity"] = "";
            doc["status"] = 1;
            doc["idSucursal"] = 1;
            doc["details"] = new JArray(renglones.Select(Renglon));
            return (JObject)Enviar(Api + ruta + "/update", doc);
        }

        /// <summary>
        /// Advances the document to workflow step 2; for cuentas por pagar the chain test then
        /// reads the step tag APLICADA, and only applied documents are paid or reconciled here.
        /// </summary>
        private void Aplicar(string ruta, string id)
        {
            Enviar(Api + ruta + "/next-step?documentID=" + id + "&idWorkflowStep=2", new JObject());
        }

        private JObject Detalle(string ruta, string id)
        {
            return (JObject)Leer(Api + ruta + "/get-detail?documentID=" + id);
        }

        /// <summary>
        /// Beneficiario (sin ruta propia: lo da de alta Compras con el proveedor; aquí por su fachada), chequera con su
        /// formato de cheque, tipos de operación de cargo y abono, y tipo de pago.
        /// </summary>
        private (int beneficiario, int chequera, int cuentaBancaria, int operacionCargo, int pagoTipo) Catalogos()
        {
            // Created through the facade with this session because, as the summary says, the
            // beneficiary has no treasury route of its own.
            BeneficiarioInfo beneficiario = new BeneficiarioFacade().Update(sessionID, new BeneficiarioInfo
            {
                Code = Codigo("B"), Nombre = "Papelera del Norte", TipoBeneficiario = "P", DiasCredito = 30, IdCompany = 1, IdBranch = 1
            });
            // A random account number between 100000 and int.MaxValue - 1; the same number goes to
            // the checkbook and to the bank statements, which ties a statement to this test's
            // checks only.
            int cuentaBancaria = new Random().Next(100000, int.MaxValue);
            // Afectador "C" marks the charge type used by the cuentas por pagar; the "A" type
            // below is the credit used by payments.
            int cargo = Catalogo("operaciones-tipos", new JObject { ["nombre"] = "Compra", ["afectador"] = "C" });
            int abono = Catalogo("operaciones-tipos", new JObject { ["nombre"] = "Pago", ["afectador"] = "A" });
            // The payment type points at the credit operation type, so payments made with it
            // credit the cuenta por pagar.
            int pagoTipo = Catalogo("pagos-tipo", new JObject { ["nombre"] = "Cheque", ["idOperacionTipo"] = abono });
            // The checkbook starts at folio 500, so the first payment made with it gets check 501.
            int chequera = Catalogo("chequeras", new JObject
            {
                ["nombre"] = "BBVA", ["idCuentaBancaria"] = cuentaBancaria, ["folioCheque"] = 500, ["idFormato"] = FormatoCheque()
            });
            return (beneficiario.Identity, chequera, cuentaBancaria, cargo, pagoTipo);
        }

        /// <summary>
        /// Formato del cheque subido por api/kernel/general/formatos: PagoService.TextoCheques lee el diseño del archivo
        /// del propio formato.
        /// </summary>
        private int FormatoCheque()
        {
            // A one-line check layout: Beneficiario in columns 1–25, MontoLetra in columns 27–71,
            // and Cargo right-aligned in columns 73–82.
            string diseno = "<Report paperHeight=\"10\"><Detail height=\"1\">" +
                "<Field name=\"Beneficiario\" column=\"1\" line=\"1\" length=\"25\" textAlign=\"Left\"/>" +
                "<Field name=\"MontoLetra\" column=\"27\" line=\"1\" length=\"45\" textAlign=\"Left\"/>" +
                "<Field name=\"Cargo\" column=\"73\" line=\"1\" length=\"10\" textAlign=\"Right\"/></Detail></Report>";
            // The design is uploaded as a base64 data URL inside the format's file; the empty _id
            // asks for a new stored file.
            JObject formato = (JObject)Enviar("api/kernel/general/formatos/update", new JObject
            {
                ["code"] = Codigo("F"), ["nombre"] = "Cheque", ["idCompany"] = 1, ["idBranch"] = 1,
                ["archivo"] = new JObject
                {
                    ["_id"] = "", ["originalFileName"] = "cheque.xml", ["contentType"] = "text/xml", ["extension"] = "xml",
                    ["content"] = "data:text/xml;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(diseno))
                }
            });
            return (int)formato["identity"];
        }

        /// <summary>
        /// Cuenta por pagar aplicada (cargo al estado de cuenta) de 10 × 100 con 5 de descuento por unidad: 950.
        /// </summary>
        private string CuentaPorPagar(int beneficiario, int operacionCargo)
        {
            // One row of 10 units at 100 with a discount of 5 per unit: 10 × (100 − 5) = 950,
            // which is the total and the opening saldo.
            string id = (string)Documento("cuentas-por-pagar", new JObject
            {
                ["idBeneficiario"] = beneficiario, ["idOperacionTipo"] = operacionCargo, ["vencimiento"] = DateTime.Today.AddDays(30),
                ["fechaDocumentoRef"] = DateTime.Today, ["referenciaAlf"] = "F", ["referenciaNum"] = 1001, ["idDivisa"] = 1, ["tipoCambio"] = 1
            }, new JObject
            {
                ["codigoConcepto"] = "PAP", ["descripcionConcepto"] = "Papel", ["cantidad"] = 10, ["costoUnitario"] = 100,
                ["descuentos"] = new JObject { ["porcentajeDescuento1"] = 5, ["descuento1"] = 5 }
            })["identity"];
            // The document is applied so that it carries a saldo that contrarecibos and payments
            // can act on.
            Aplicar("cuentas-por-pagar", id);
            return id;
        }

        /// <summary>
        /// One payment row crediting importe to the cuenta por pagar, with an optional contrarecibo
        /// ("" when there is none); after applying it, the re-read detail supplies the folio and
        /// identity.
        /// </summary>
        private JObject Pago(int beneficiario, int pagoTipo, int chequera, string cuentaPorPagar, string contrarecibo, decimal importe)
        {
            JObject pago = Documento("pagos", new JObject
            {
                ["idBeneficiario"] = beneficiario, ["idPagoTipo"] = pagoTipo, ["idChequera"] = chequera, ["idDivisa"] = 1, ["tipoCambio"] = 1,
                ["observaciones"] = "Pago factura F1001"
            }, new JObject { ["idCuentaPorPagar"] = cuentaPorPagar, ["fechaCuentaPorPagar"] = DateTime.Today, ["importe"] = importe, ["idContrareciboTit"] = contrarecibo });
            Aplicar("pagos", (string)pago["identity"]);
            return Detalle("pagos", (string)pago["identity"]);
        }

        [Fact]
        public void Cadena_CuentaPorPagarContrareciboPagoYConciliacionBancaria()
        {
            var c = Catalogos();
            string cxp = CuentaPorPagar(c.beneficiario, c.operacionCargo);
            JObject cuenta = Detalle("cuentas-por-pagar", cxp);
            Assert.Equal(950m, (decimal)cuenta["total"]);
            Assert.Equal(950m, (decimal)cuenta["saldo"]);
            // 950 is both total and saldo before any payment, and applying left the document on
            // the APLICADA step.
            Assert.Equal("APLICADA", (string)cuenta["currentStep"]["tag"]);

            // This row is kept so the duplicate contrarecibo below can reuse a deep copy of it.
            JObject renglon = new JObject { ["idCuentaPorPagarTit"] = cxp, ["fechaCuentaPorPagar"] = DateTime.Today, ["subTotal"] = 950, ["total"] = 950 };
            string cr = (string)Documento("contrarecibos-tit", new JObject
            {
                ["idBeneficiario"] = c.beneficiario, ["vencimiento"] = DateTime.Today.AddDays(30), ["tipoCambio"] = 1, ["tipoCambioPago"] = 1
            }, renglon)["identity"];
            Aplicar("contrarecibos-tit", cr);
            // Applying the contrarecibo writes its identity back onto the cuenta por pagar.
            Assert.Equal(cr, (string)Detalle("cuentas-por-pagar", cxp)["idContrareciboTit"]);
            // A second contrarecibo for the same cuenta por pagar is built by hand, with a new
            // identity and an added row, and must be rejected with a message naming that folio.
            JObject otro = new JObject { ["idBeneficiario"] = c.beneficiario, ["vencimiento"] = DateTime.Today, ["identity"] = "", ["status"] = 1, ["idSucursal"] = 1,
                ["details"] = new JArray(Renglon((JObject)renglon.DeepClone())) };
            Assert.StartsWith("Existe un contra recibo referenciando el folio " + cxp, Error(Api + "contrarecibos-tit/update", otro));

            // The window runs from yesterday to tomorrow around the cuenta's date; exactly one
            // pending item is expected, for the full 950.
            JToken pendientes = Leer(Api + "pagos/load-cxp-by-beneficiario?fechaIni=" + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") +
                "&fechaFin=" + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") + "&idBeneficiario=" + c.beneficiario + "&fechaFiltro=F&idDivisa=0&idSucursal=1");
            Assert.Equal(950m, (decimal)Assert.Single(pendientes)["importe"]);

            // Pago parcial: toma el siguiente cheque de la chequera, abona la cuenta por pagar y liquida el contrarecibo.
            JObject pago = Pago(c.beneficiario, c.pagoTipo, c.chequera, cxp, cr, 600);
            // Folio 501 is the checkbook's folio 500 plus one.
            Assert.Equal(501, (int)pago["folio"]);
            // 950 − 600 leaves 350 on the cuenta por pagar.
            Assert.Equal(350m, (decimal)Detalle("cuentas-por-pagar", cxp)["saldo"]);
            // One check text comes back for the one payment, with the amount written out in words.
            string[] cheque = Enviar(Api + "pagos/to-cheques", new JArray((string)pago["identity"])).ToObject<string[]>();
            Assert.Contains("SEISCIENTOS PESOS 00/100 M.N.", Assert.Single(cheque));

            // El banco cobra el cheque 501: al conciliar, el retiro queda ligado al pago y el pago cobrado ese día.
            string ec = (string)Documento("estados-cuenta-bancarios", new JObject
            {
                ["idCuentaBancaria"] = c.cuentaBancaria, ["fechaPrimerMovimiento"] = DateTime.Today, ["fechaUltimoMovimiento"] = DateTime.Today.AddDays(2)
            }, new JObject { ["fechaMovimiento"] = DateTime.Today.AddDays(2), ["referencia"] = "CH-0501", ["concepto"] = "CHEQUE", ["importeRetiros"] = 600 },
               new JObject { ["fechaMovimiento"] = DateTime.Today, ["referencia"] = "CH-0501", ["concepto"] = "COMISION", ["importeRetiros"] = 15 })["identity"];
            // The statement has two withdrawals with the same reference: the 600 check dated two
            // days ahead and a 15 commission dated today.
            Aplicar("estados-cuenta-bancarios", ec);
            JObject estado = Detalle("estados-cuenta-bancarios", ec);
            // Only the 600 withdrawal is reconciled; the commission stays unreconciled even though
            // it shares the check's reference.
            Assert.Equal(new[] { true, false }, estado["details"].Select(d => (bool)d["conciliado"]).ToArray());
            Assert.Equal((string)pago["identity"], (string)estado["details"][0]["idDocumentoRef"]);
            // The reconciled withdrawal records the payment's check folio, 501, and only its 600
            // counts as reconciled withdrawals.
            Assert.Equal(501, (int)estado["details"][0]["conciliadoReferencia"]);
            Assert.Equal(600m, (decimal)estado["importeConciliadosRetiros"]);
            // The payment's collection date becomes the date of the matched withdrawal, two days
            // ahead.
            Assert.Equal(DateTime.Today.AddDays(2), ((DateTimeOffset)Detalle("pagos", (string)pago["identity"])["fechaCobro"]).Date);
        }

        /// <summary>
        /// Dos renglones de un pago que abonan la misma cuenta por pagar con IVA (10 × 100, IVA de 16 por unidad: 1160): cada
        /// renglón toma la base del IVA en su proporción (580 → 500, 290 → 250), no la de los dos renglones juntos, así que el
        /// pago guarda 120 de IVA trasladado (80 + 40).
        /// </summary>
        [Fact]
        public void Pago_DosRenglonesDeLaMismaCuentaPorPagarNoDuplicanSuImpuesto()
        {
            var c = Catalogos();
            // A transferred ("T") tax is created so the cuenta por pagar row can carry it.
            int iva = (int)Enviar("api/contabilidad/impuestos/update", new JObject
            {
                ["code"] = Codigo("I"), ["nombre"] = "IVA", ["factor"] = "T", ["idCompany"] = 1, ["idBranch"] = 1
            })["identity"];
            // Tax base 100 at 0.16 gives 16 per unit; over 10 units that is 160, so the total is
            // 1000 + 160 = 1160.
            string cxp = (string)Documento("cuentas-por-pagar", new JObject
            {
                ["idBeneficiario"] = c.beneficiario, ["idOperacionTipo"] = c.operacionCargo, ["vencimiento"] = DateTime.Today.AddDays(30),
                ["fechaDocumentoRef"] = DateTime.Today, ["referenciaAlf"] = "F", ["referenciaNum"] = 1002, ["idDivisa"] = 1, ["tipoCambio"] = 1
            }, new JObject
            {
                ["codigoConcepto"] = "PAP", ["descripcionConcepto"] = "Papel", ["cantidad"] = 10, ["costoUnitario"] = 100,
                ["impuestos"] = new JArray(new JObject { ["idImpuesto"] = iva, ["impuesto"] = new JObject { ["identity"] = iva }, ["base"] = 100,
                    ["tasaOCuota"] = 0.16m, ["tipoFactor"] = "T", ["tipoAplicacion"] = "T" })
            })["identity"];
            Aplicar("cuentas-por-pagar", cxp);
            Assert.Equal(1160m, (decimal)Detalle("cuentas-por-pagar", cxp)["total"]);

            // A local row builder: each row carries only the cuenta por pagar and the amount it
            // pays.
            JObject Renglon(decimal importe) => new JObject { ["idCuentaPorPagar"] = cxp, ["fechaCuentaPorPagar"] = DateTime.Today, ["importe"] = importe };
            // The payment is only saved, not applied; together its two rows pay 870 of the 1160.
            JObject pago = Documento("pagos", new JObject
            {
                ["idBeneficiario"] = c.beneficiario, ["idPagoTipo"] = c.pagoTipo, ["idChequera"] = c.chequera, ["idDivisa"] = 1, ["tipoCambio"] = 1
            }, Renglon(580), Renglon(290));
            // The stored tax column is read straight from the table. For 580 the base is 580 /
            // 1160 × 1000 = 500, so the IVA is 80; for 290 it is 250 and 40, so 120 in all.
            IDbConnection conexion = DataServices.OpenConnection();
            try
            {
                var sentencia = new SentenceSQL("SELECT ImpuestosTrasladados FROM Treasury.Pagos WHERE IdPago = @Id", conexion);
                sentencia.Parameters.Add("@Id", DbType.String).Value = (string)pago["identity"];
                Assert.Equal(120m, Convert.ToDecimal(sentencia.GetTable().Rows[0][0]));
            }
            finally
            {
                // The connection is closed in finally so a failed assert does not leave it open.
                DataServices.CloseConnection(conexion);
            }
        }

        /// <summary>
        /// Cancelar los abonos de un pago aplicado (PagoService.CancelarAbonarCuentasPorPagar) revierte lo pagado: la cuenta
        /// por pagar de 950 con un pago de 600 vuelve a su saldo de 950.
        /// </summary>
        [Fact]
        public void Pago_CancelarSusAbonosDevuelveElSaldoDeLaCuentaPorPagar()
        {
            var c = Catalogos();
            string cxp = CuentaPorPagar(c.beneficiario, c.operacionCargo);
            // Paid without a contrarecibo; after applying, 950 − 600 leaves 350.
            string pago = (string)Pago(c.beneficiario, c.pagoTipo, c.chequera, cxp, "", 600)["identity"];
            Assert.Equal(350m, (decimal)Detalle("cuentas-por-pagar", cxp)["saldo"]);
            IDbConnection conexion = DataServices.OpenConnection();
            try
            {
                // The service works on this session and the open connection; GetDetail loads the
                // applied payment whose credits are then reversed.
                var servicio = new PagoService(sessionID, conexion);
                servicio.CancelarAbonarCuentasPorPagar(servicio.GetDetail(pago));
            }
            finally
            {
                DataServices.CloseConnection(conexion);
            }
            // The 600 is added back: 350 + 600 = 950.
            Assert.Equal(950m, (decimal)Detalle("cuentas-por-pagar", cxp)["saldo"]);
        }

        /// <summary>
        /// La cadena completa: requisición → orden → recepción con el comprobante del proveedor → su paso CXP (Compras
        /// genera la cuenta por pagar con el beneficiario del proveedor) → contrarecibo → pago → conciliación bancaria.
        /// </summary>
        [Fact]
        public void Cadena_DesdeLaRequisicionDeComprasHastaLaConciliacion()
        {
            // ComprasBase supplies the purchases catalogs (article, unit, central, departments,
            // provider, currency) used below.
            ComprasBase b = ComprasBase.De(host);
            var c = Catalogos();
            int operacion = ComprasBase.Id(b.Guardar("api/compras/operaciones-tipos/", new JObject { ["nombre"] = "Compra a crédito" }));
            // A budget of 1000 that the requisition is charged to.
            string presupuesto = b.Presupuesto(1000);
            string req = (string)b.Documento("api/compras/requisiciones/", new JObject
            {
                ["idArticulo"] = b.Articulo, ["idUnidadMedida"] = b.Pieza, ["cantidad"] = 5, ["idCentral"] = b.Central, ["idDepartamento"] = b.Departamento,
                ["idCentroRecepcion"] = b.CentroRecepcion, ["idCentroCosto"] = b.CentroCosto, ["idPresupuesto"] = presupuesto, ["idCategoriaPresupuestal"] = b.Categoria
            })["identity"];
            // Moves the requisition forward so that it is listed as pending for orders.
            b.Avanzar("api/compras/requisiciones/", req, 1);
            JArray pendientes = (JArray)b.Enviar(HttpMethod.Get, "api/compras/ordenes/requisiciones-pendientes?IdCentral=" + b.Central + "&FechaIni=" +
                DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") + "&FechaFin=" + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), null);
            // Only this test's requisition is sent, filtered out of every pending one in the
            // window, so one order is generated.
            b.Enviar(HttpMethod.Post, "api/compras/ordenes/generar-desde-requisiciones?IdCentral=" + b.Central + "&IdDepartamento=" + b.Departamento +
                "&IdSucursal=1&IdEmpresa=1", new JArray(pendientes.Where(p => (string)p["idRequisicion"] == req)));
            // The order is found through the idOrden the requisition gains once the order is
            // generated.
            JObject orden = (JObject)b.Enviar(HttpMethod.Get, "api/compras/ordenes/get-detail?documentID=" +
                (string)b.Enviar(HttpMethod.Get, "api/compras/requisiciones/get-detail?documentID=" + req, null)["idOrden"], null);
            // The provider's comprobante for 50; the cuenta por pagar created later carries this
            // same amount as its saldo.
            JObject comprobante = b.Comprobante(b.Rfc, 50);
            // create returns a blank reception, and the merge below fills its header and one row
            // per order row for 5 units.
            var recepcion = (JObject)b.Enviar(HttpMethod.Get, "api/compras/recepciones/create", null);
            recepcion.Merge(new JObject
            {
                ["idSucursal"] = 1, ["idCentralCompras"] = b.Central, ["idCentroRecepcion"] = b.CentroRecepcion, ["idProveedor"] = b.Proveedor,
                ["idOrdenTit"] = orden["identity"], ["fechaOrden"] = orden["fechaSys"], ["idDivisa"] = b.Divisa, ["tipoCambio"] = 1,
                ["idComprobante"] = comprobante["identity"], ["idOperacionTipo"] = operacion,
                ["details"] = new JArray(orden["details"].Select(d => new JObject
                {
                    ["ID"] = 0, ["idOrdenDetRef"] = d["id"], ["idArticulo"] = d["idArticulo"], ["cantidad"] = 5, ["idUnidadMedida"] = d["idUnidadMedida"],
                    ["costoUnitario"] = d["costoUnitario"], ["idDepartamento"] = d["idDepartamento"], ["State"] = "ADDED"
                }))
            });
            string idRecepcion = (string)b.Enviar(HttpMethod.Post, "api/compras/recepciones/save", recepcion)["identity"];
            // Advancing the reception to step 2 is what produces the cuenta por pagar read below.
            b.Avanzar("api/compras/recepciones/", idRecepcion, 2);

            // The reception's detail carries the identity of the cuenta por pagar created for it.
            string cxp = (string)b.Enviar(HttpMethod.Get, "api/compras/recepciones/get-detail?documentID=" + idRecepcion, null)["idCuentaPorPagarTit"];
            JObject cuenta = Detalle("cuentas-por-pagar", cxp);
            Assert.Equal(50m, (decimal)cuenta["saldo"]);
            Assert.Equal(idRecepcion, (string)cuenta["idDocumentoRef"]);
            // The beneficiary is taken from the generated cuenta por pagar, not the one from
            // Catalogos, because purchases registered it for the provider.
            int beneficiario = (int)cuenta["idBeneficiario"];

            string cr = (string)Documento("contrarecibos-tit", new JObject { ["idBeneficiario"] = beneficiario, ["vencimiento"] = DateTime.Today.AddDays(30) },
                new JObject { ["idCuentaPorPagarTit"] = cxp, ["fechaCuentaPorPagar"] = cuenta["fechaSys"], ["subTotal"] = 50, ["total"] = 50 })["identity"];
            Aplicar("contrarecibos-tit", cr);
            JObject pago = Pago(beneficiario, c.pagoTipo, c.chequera, cxp, cr, 50);
            // 50 − 50 leaves nothing owed.
            Assert.Equal(0m, (decimal)Detalle("cuentas-por-pagar", cxp)["saldo"]);
            // The withdrawal reference is "CHEQUE " followed by the payment's check folio, and its
            // amount is the same 50.
            string ec = (string)Documento("estados-cuenta-bancarios", new JObject
            {
                ["idCuentaBancaria"] = c.cuentaBancaria, ["fechaPrimerMovimiento"] = DateTime.Today, ["fechaUltimoMovimiento"] = DateTime.Today
            }, new JObject { ["fechaMovimiento"] = DateTime.Today, ["referencia"] = "CHEQUE " + (int)pago["folio"], ["concepto"] = "CHEQUE", ["importeRetiros"] = 50 })["identity"];
            Aplicar("estados-cuenta-bancarios", ec);
            Assert.True((bool)Detalle("estados-cuenta-bancarios", ec)["details"][0]["conciliado"]);
        }

        /// <summary>
        /// Calls leer every 500 ms until the job reports completed or any error; a null reply keeps
        /// it polling. It fails after 60 seconds, and it returns a failed job too so the caller can
        /// show its errorMessage.
        /// </summary>
        private JObject Trabajo(Func<JObject> leer)
        {
            Stopwatch reloj = Stopwatch.StartNew();
            while (true)
            {
                JObject trabajo = leer();
                if (trabajo != null && ((bool)trabajo["completed"] || (int)trabajo["errorCount"] > 0))
                    return trabajo;
                Assert.True(reloj.Elapsed < TimeSpan.FromSeconds(60), "El trabajo no terminó en 60 s");
                Thread.Sleep(500);
            }
        }

        [Fact]
        public void JobImprimirCheques_EscribeElArchivoDelLoteYUnRenglonDeColaPorPago()
        {
            var c = Catalogos();
            string cxp = CuentaPorPagar(c.beneficiario, c.operacionCargo);
            // Pays the full 950, so the check amount in words below is for 950.
            string pago = (string)Pago(c.beneficiario, c.pagoTipo, c.chequera, cxp, "", 950)["identity"];

            // The batch reply gives both the queue job to wait for and the batch id whose files
            // are then listed.
            JObject lote = (JObject)Enviar(Api + "pagos/lote-cheques", new JArray(pago));
            JObject trabajo = Trabajo(() => (JObject)Leer("api/kernel/queue/job/get-detail-id?itemID=" + (int)lote["idJobQueue"]));
            Assert.True((bool)trabajo["completed"], (string)trabajo["errorMessage"]);

            // The batch must have written exactly one file; its path uses backslashes and is
            // rebuilt under the file server's root.
            string archivo = (string)Assert.Single(Leer("api/kernel/printing/lotes/files?id=" + (int)lote["id"]));
            string texto = File.ReadAllText(Path.Combine(Server.FileServerPath, archivo.Replace('\\', '/')));
            Assert.Contains("NOVECIENTOS CINCUENTA PESOS", texto);
        }

        [Fact]
        public void JobEstadosCuentaFotografia_GuardaElSaldoDelDiaDeCadaCuentaPorPagar()
        {
            var c = Catalogos();
            string cxp = CuentaPorPagar(c.beneficiario, c.operacionCargo);
            // A partial payment of 200 against the 950 charge.
            Pago(c.beneficiario, c.pagoTipo, c.chequera, cxp, "", 200);

            IDbConnection conexion = DataServices.OpenConnection();
            try
            {
                // Enqueued with a default schedule on this connection; the snapshot is written
                // later, so the table is polled until the row for today appears.
                new JobEstadosCuentaFotografia().Enqueue(new ScheduleInfo(), conexion);
                var sentencia = new SentenceSQL("SELECT Cargos, Abonos, Saldo FROM Treasury.EstadosCuentaFotografia WHERE IdCuentaPorPagar = @Id AND Fecha = @Fecha", conexion);
                sentencia.Parameters.Add("@Id", DbType.String).Value = cxp;
                sentencia.Parameters.Add("@Fecha", DbType.Date).Value = DateTime.Today;
                Stopwatch reloj = Stopwatch.StartNew();
                DataTable fila;
                while ((fila = sentencia.GetTable()).Rows.Count == 0)
                {
                    Assert.True(reloj.Elapsed < TimeSpan.FromSeconds(60), "La fotografía no se tomó en 60 s");
                    Thread.Sleep(500);
                }
                // Charges 950, credits 200 and saldo 950 − 200 = 750; each value goes through
                // Convert.ToDecimal so the comparison does not depend on the column types.
                Assert.Equal(new object[] { 950m, 200m, 750m }, fila.Rows[0].ItemArray.Select(v => (object)Convert.ToDecimal(v)).ToArray());
            }
            finally
            {
                DataServices.CloseConnection(conexion);
            }
        }

        /// <summary>
        /// Each case pairs a catalog route with the smallest JSON its update accepts; code, company
        /// and branch are added at run time.
        /// </summary>
        public static TheoryData<string, string> Catalogos_ = new TheoryData<string, string>
        {
            { "chequeras", "{\"nombre\":\"Chequera\",\"idCuentaBancaria\":1}" },
            { "conceptos", "{\"nombre\":\"Renta\"}" },
            { "operaciones-tipos", "{\"nombre\":\"Compra\",\"afectador\":\"C\"}" },
            { "pagos-tipo", "{\"nombre\":\"Transferencia\"}" },
            { "cajas", "{\"Nombre\":\"Caja\",\"IdChequeraDefault\":1,\"IdCuenta\":0,\"CajasChequeras\":[]}" },
            { "empresas", "{\"idCuenta\":3}" },
            { "sucursales", "{\"idCajaPredeterminada\":2}" },
        };

        /// <summary>
        /// Create, read by id, find by keyword, reject a second save with the same code,
        /// deactivate, and finally delete.
        /// </summary>
        [Theory]
        [MemberData(nameof(Catalogos_))]
        public void Catalogo_ViajeRedondo(string ruta, string json)
        {
            string codigo = Codigo("C");
            JObject info = JObject.Parse(json);
            info["code"] = codigo;
            // A clone is sent so the first save does not alter info, which is sent again below.
            int id = Catalogo(ruta, (JObject)info.DeepClone());
            try
            {
                Assert.Equal(codigo, (string)Leer(Api + ruta + "/get-detail-id?itemID=" + id)["code"]);
                Assert.Contains(Leer(Api + ruta + "/search-keyword?idBranch=1&keyword=" + codigo), r => (int)r["id"] == id);
                info["idCompany"] = 1;
                info["idBranch"] = 1;
                // Sending the same code again without an identity must be refused as a duplicate.
                Assert.Contains("Ya existe un elemento con el mismo código", Error(Api + ruta + "/update", info));
                Enviar(Api + ruta + "/change-status?itemID=" + id + "&active=false", new JObject());
                Assert.False((bool)Leer(Api + ruta + "/get-detail-id?itemID=" + id)["active"]);
            }
            finally
            {
                // Deleted in finally so the catalog row does not stay behind when an assert fails.
                client.DeleteAsync(Api + ruta + "/delete?itemID=" + id).Wait();
            }
        }

        /// <summary>
        /// pagos has no JSON because it needs the id of a payment type that only exists once the
        /// test has created it.
        /// </summary>
        public static TheoryData<string, string> Documentos_ = new TheoryData<string, string>
        {
            { "cuentas-por-pagar", "{\"vencimiento\":\"2030-01-31\",\"fechaDocumentoRef\":\"2030-01-01\",\"referenciaAlf\":\"F\"}" },
            { "contrarecibos-tit", "{\"vencimiento\":\"2030-01-31\"}" },
            { "estados-cuenta-bancarios", "{\"idCuentaBancaria\":1,\"fechaPrimerMovimiento\":\"2030-01-01\",\"fechaUltimoMovimiento\":\"2030-01-31\"}" },
            { "pagos", null },
        };

        /// <summary>
        /// create → update (borrador con los campos que el código exige) → get-detail → search → delete.
        /// </summary>
        [Theory]
        [MemberData(nameof(Documentos_))]
        public void Documento_ViajeRedondo(string ruta, string json)
        {
            // The blank document from create is the base, and the fields each route insists on are
            // merged over it.
            JObject doc = (JObject)Leer(Api + ruta + "/create");
            JObject propios = json == null ? new JObject { ["idPagoTipo"] = Catalogo("pagos-tipo", new JObject { ["nombre"] = "Efectivo" }) } : JObject.Parse(json);
            doc.Merge(propios);
            doc["idSucursal"] = 1;
            string id = (string)Enviar(Api + ruta + "/update", doc)["identity"];
            // A new document's identity is an 18-character string.
            Assert.Equal(18, id.Length);
            // The saved draft comes back with status 1.
            Assert.Equal(1, (int)Detalle(ruta, id)["status"]);
            // An empty list of conditions returns all documents for branch 1, among which the new
            // one must appear.
            JObject hallados = (JObject)Enviar(Api + ruta + "/search?idSucursal=1", new JObject { ["conditions"] = new JArray() });
            Assert.Contains(hallados["rows"], r => (string)r["id"] == id);
            HttpResponseMessage borrado = client.DeleteAsync(Api + ruta + "/delete?documentID=" + id).Result;
            // A successful delete answers with the literal body "true".
            Assert.Equal("true", borrado.Content.ReadAsStringAsync().Result);
        }
    }
}
