/*
 * Exercises the human-resources endpoints with round trips. Each catalog is created from its
 * create template, read back, and found by keyword and by code. It is then deactivated, deleted,
 * and must fail to load. Documents are created, found as drafts and deleted. Campos prepares the
 * catalog payloads. Further tests cover company and branch saved over row 1, document-type search
 * by process, and severance sheets and their concept rows. They also cover employees' beneficiary
 * and debtor, the attendance PDF, a deleted period day, and rejected duplicate codes and blank
 * RFCs.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.RH.Tests
{
    /// <summary>
    /// Ida y vuelta estándar de los catálogos, jerarquías y documentos de RH (011) con los campos que cada servicio exige
    /// llenos: alta, lectura, búsquedas, cambio de estatus y baja. Los documentos que salen de un proceso (nóminas, sus
    /// recibos, recibos y programaciones de ADAM) se prueban en RHProcesosTests, y consultaasistenciaempleados (que sólo
    /// consulta el kárdex) en la evaluación del kárdex.
    /// </summary>
    [Collection("Host")]
    public class RHControladoresTests
    {
        private readonly RHEntorno e;

        public RHControladoresTests(MiratixHost host)
        {
            e = RHEntorno.De(host);
        }

        /// <summary>Lo que da create, con los textos llenos (como el sondeo) y lo que el servicio de cada catálogo exige.</summary>
        private JObject Campos(string ruta, string codigo)
        {
            // The create endpoint supplies the starting payload with the defaults each catalog
            // sends.
            var info = (JObject)e.Enviar(HttpMethod.Get, ruta + "create", null);
            // Every empty text property whose name does not start with id is given the lowercase
            // code. ToList takes the matches first so the loop does not enumerate the object while
            // changing it.
            foreach (JProperty p in info.Properties().Where(p => p.Value.Type == JTokenType.String && (string)p.Value == "" && !p.Name.StartsWith("id")).ToList())
                p.Value = codigo.ToLowerInvariant();
            // code, idCompany and idBranch are set after the filler, so they override whatever it
            // wrote.
            info["code"] = codigo;
            info["idCompany"] = 1;
            info["idBranch"] = 1;
            // A fixed base day to which only hours are added: entry at 9, exit at 18 and lunch at
            // 14.
            DateTime dia = new DateTime(1900, 1, 1);
            switch (ruta)
            {
                case "api/rh/horarios/":
                    // tipoEvaluacion is set to empty after the filler, which would otherwise have
                    // given any blank text field the code.
                    info["tipoHorario"] = "F"; info["tipoEvaluacion"] = "";
                    foreach (string h in new[] { "horaEntrada", "horaSalida", "horaComida" })
                        info[h] = dia.AddHours(h == "horaEntrada" ? 9 : h == "horaSalida" ? 18 : 14);
                    break;
                case "api/rh/empleados/":
                    // Both RFCs share the first three characters of e.S, so the employee's and the
                    // taxpayer's RFC match.
                    info.Merge(new JObject
                    {
                        ["sexo"] = "F", ["rfc"] = "PERJ850505" + e.S.Substring(0, 3), ["curp"] = "PERJ850505MJCRRN03", ["imss"] = "12345678903", ["claveEntFed"] = "JAL",
                        ["fechaNacimiento"] = new DateTime(1985, 5, 5), ["fechaIngreso"] = new DateTime(2024, 1, 8),
                        ["persona"] = new JObject { ["nombre"] = "Juana", ["apellidoPaterno"] = "Pérez", ["apellidoMaterno"] = "Ríos" },
                        ["contribuyente"] = new JObject { ["rfc"] = "PERJ850505" + e.S.Substring(0, 3), ["razonSocial"] = "Juana Pérez Ríos" }
                    });
                    // Each nested object that carries idCompany, whether from create or merged
                    // above, gets the same code and company 1, branch 1.
                    foreach (JObject anidado in info.Properties().Select(p => p.Value).OfType<JObject>().Where(o => o["idCompany"] != null))
                    {
                        anidado["code"] = codigo;
                        anidado["idCompany"] = 1;
                        anidado["idBranch"] = 1;
                    }
                    break;
            }
            return info;
        }

        [Theory]
        [InlineData("checadores"), InlineData("clases-nominas"), InlineData("companias"), InlineData("conceptos-adam")]
        [InlineData("dispositivos-nixtla"), InlineData("documentos-tipos"), InlineData("empleados"), InlineData("empresas-adam"), InlineData("firmwares")]
        [InlineData("horarios"), InlineData("incidencias"), InlineData("motivos"), InlineData("periodicidad-pago"), InlineData("plazas")]
        [InlineData("tipos-descuentos"), InlineData("tipos-eventos"), InlineData("tipos-incidencias"), InlineData("tipos-nominas"), InlineData("tipos-per-ded")]
        [InlineData("turno"), InlineData("cedulasfiniquitos"), InlineData("departamento"), InlineData("puesto"), InlineData("conceptos-fichas")]
        public void Catalogo_IdaYVuelta(string nombre)
        {
            // conceptos-fichas sits under a different route prefix from the other catalogs.
            string r = (nombre == "conceptos-fichas" ? "api/miratix.business.rh/" : "api/rh/") + nombre + "/";
            string codigo = e.Codigo();
            // The code from e.Codigo() ties every later lookup to this one row.
            int id = RHEntorno.Id(e.Enviar(HttpMethod.Post, r + "update", Campos(r, codigo)));
            Assert.Equal(id, RHEntorno.Id(e.Enviar(HttpMethod.Get, r + "get-detail-id?itemID=" + id, null)));
            Assert.Contains(e.Enviar(HttpMethod.Get, r + "search-keyword?idBranch=1&keyword=" + codigo, null), f => (int)f["id"] == id);
            var porCodigo = new JObject { ["conditions"] = new JArray(new JObject { ["field"] = "Codigo", ["operator"] = "=", ["value"] = codigo, ["valueType"] = "string" }) };
            // Assert.Single also proves the search by code finds no other row with that code.
            Assert.Equal(id, (int)Assert.Single(e.Enviar(HttpMethod.Post, r + "search?idBranch=1", porCodigo)["rows"])["id"]);
            // These two catalogs are the ones checked in the hierarchy list.
            if (nombre == "departamento" || nombre == "puesto")
                Assert.Contains(e.Enviar(HttpMethod.Get, r + "load-hierarchy?idBranch=1", null), n => (int)n["identity"] == id);
            // The row is deactivated first and must read back inactive before it is deleted.
            e.Enviar(HttpMethod.Post, r + "change-status?itemID=" + id + "&active=false", null);
            Assert.False((bool)e.Enviar(HttpMethod.Get, r + "get-detail-id?itemID=" + id, null)["active"]);
            e.Enviar(HttpMethod.Delete, r + "delete?itemID=" + id, null);
            // After the delete, loading the same id must give an error.
            e.Error(HttpMethod.Get, r + "get-detail-id?itemID=" + id, null);
        }

        /// <summary>Los datos de RH de la empresa y la sucursal se guardan sobre las que ya existen (la 1 de la semilla).</summary>
        [Theory]
        [InlineData("empresas"), InlineData("sucursales")]
        public void EmpresaYSucursal_SeGuardanSobreLaExistente(string nombre)
        {
            string r = "api/rh/" + nombre + "/";
            // The record read for row 1 is saved back with only idBranch set. The update must
            // return 1 rather than a new id.
            var info = (JObject)e.Enviar(HttpMethod.Get, r + "get-detail-id?itemID=1", null);
            info["idBranch"] = 1;
            int id = RHEntorno.Id(e.Enviar(HttpMethod.Post, r + "update", info));
            Assert.Equal(1, id);
            // An empty condition list is sent, so row 1 must appear among all rows of branch 1.
            Assert.Contains(e.Enviar(HttpMethod.Post, r + "search?idBranch=1", new JObject { ["conditions"] = new JArray() })["rows"], f => (int)f["id"] == 1);
        }

        [Theory]
        [InlineData("fichas-tit"), InlineData("solicitudes-vacacionales")]
        public void Documento_IdaYVuelta(string nombre)
        {
            string r = "api/rh/" + nombre + "/";
            // Document identities are strings, and both document kinds are expected to have 18
            // characters.
            string id = (string)(nombre == "fichas-tit" ? e.Ficha(200) : e.Solicitud(new DateTime(2024, 5, 6), new DateTime(2024, 5, 7)))["identity"];
            Assert.Equal(18, id.Length);
            Assert.Equal(id, (string)e.Enviar(HttpMethod.Get, r + "get-detail?documentID=" + id, null)["identity"]);
            JToken fila = e.Enviar(HttpMethod.Post, r + "search?idSucursal=1", new JObject { ["conditions"] = new JArray() })["rows"].Single(f => (string)f["id"] == id);
            // A freshly created document must show the Borrador status in the search rows.
            Assert.Equal("Borrador", (string)fila["estatus"]);
            e.Enviar(HttpMethod.Delete, r + "delete?documentID=" + id, null);
            e.Error(HttpMethod.Get, r + "get-detail?documentID=" + id, null);
        }

        /// <summary>El tipo de documento se guarda con el proceso que lo pide y la búsqueda por proceso lo encuentra.</summary>
        [Fact]
        public void TipoDeDocumentoSeBuscaPorSuProceso()
        {
            string codigo = e.Codigo();
            int id = RHEntorno.Id(e.Guardar("api/rh/documentos-tipos/", new JObject { ["code"] = codigo, ["nombre"] = "Acta de nacimiento", ["proceso"] = "EMPLEADO" }));
            Assert.Equal("EMPLEADO", (string)e.Enviar(HttpMethod.Get, "api/rh/documentos-tipos/get-detail-id?itemID=" + id, null)["proceso"]);
            // Searching with proceso=EMPLEADO and the unique code must find exactly this type.
            JToken encontrado = Assert.Single(e.Enviar(HttpMethod.Get, "api/rh/documentos-tipos/search-tipo-documento?proceso=EMPLEADO&keyWord=" + codigo + "&idBranch=1", null));
            Assert.Equal(id, RHEntorno.Id(encontrado));
        }

        /// <summary>El tipo de documento guardado sin proceso (su proceso queda nulo) lo encuentra la búsqueda sin proceso.</summary>
        [Fact]
        public void TipoDeDocumentoSinProcesoSeBuscaSinProceso()
        {
            string codigo = e.Codigo();
            int id = RHEntorno.Id(e.Guardar("api/rh/documentos-tipos/", new JObject { ["code"] = codigo, ["nombre"] = "INE" }));
            // Without a proceso parameter, the search must still find the type whose process
            // stayed empty.
            JToken encontrado = Assert.Single(e.Enviar(HttpMethod.Get, "api/rh/documentos-tipos/search-tipo-documento?keyWord=" + codigo + "&idBranch=1", null));
            Assert.Equal(id, RHEntorno.Id(encontrado));
        }

        /// <summary>La cédula de finiquito guardada con update-cedula se lee con su empleado, sus datos y sus importes.</summary>
        [Fact]
        public void CedulaDeFiniquitoGuardaSusDatos()
        {
            // The create template is merged with the test values and saved through update-cedula,
            // not the plain update route.
            var cedula = (JObject)e.Enviar(HttpMethod.Get, "api/rh/cedulasfiniquitos/create", null);
            cedula.Merge(new JObject
            {
                ["code"] = e.Codigo(), ["idCompany"] = 1, ["idBranch"] = 1, ["idEmpleado"] = e.IdLuis, ["departamento"] = "Ventas", ["sindicalizado"] = true,
                ["fechaBaja"] = new DateTime(2024, 3, 15), ["sueldoDiario"] = 280m, ["otros"] = 150.5m, ["autoriza"] = "Gerente de RH"
            });
            int id = RHEntorno.Id(e.Enviar(HttpMethod.Post, "api/rh/cedulasfiniquitos/update-cedula", cedula));
            JToken leida = e.Enviar(HttpMethod.Get, "api/rh/cedulasfiniquitos/get-detail-id?itemID=" + id, null);
            // Comparing one tuple checks all seven stored values in a single assertion.
            Assert.Equal((e.IdLuis, "Ventas", true, new DateTime(2024, 3, 15), 280m, 150.5m, "Gerente de RH"), ((int)leida["idEmpleado"], (string)leida["departamento"],
                (bool)leida["sindicalizado"], (DateTime)leida["fechaBaja"], (decimal)leida["sueldoDiario"], (decimal)leida["otros"], (string)leida["autoriza"]));
        }

        /// <summary>
        /// La cédula guardada con dos renglones de negociación y uno de ISR se lee con ellos en su lista; guardada otra vez con uno en
        /// Eliminar, se lee sin él.
        /// </summary>
        [Fact]
        public void CedulaDeFiniquitoGuardaSusRenglonesDeConcepto()
        {
            // Each row gets the same amount as taxed and total; Renglones reduces a list to
            // concept and total pairs for comparison.
            JObject Renglon(string concepto, decimal importe) => new JObject { ["concepto"] = concepto, ["importeGravado"] = importe, ["importeTotal"] = importe };
            (string, decimal)[] Renglones(JToken lista) => lista.Select(r => ((string)r["concepto"], (decimal)r["importeTotal"])).ToArray();
            var cedula = (JObject)e.Enviar(HttpMethod.Get, "api/rh/cedulasfiniquitos/create", null);
            cedula.Merge(new JObject
            {
                ["code"] = e.Codigo(), ["idCompany"] = 1, ["idBranch"] = 1, ["idEmpleado"] = e.IdLuis,
                ["conceptosNegociacion"] = new JArray(Renglon("Indemnización", 8400m), Renglon("Prima de antigüedad", 1200.5m)), ["conceptosIsr"] = new JArray(Renglon("ISR", 950m))
            });
            int id = RHEntorno.Id(e.Enviar(HttpMethod.Post, "api/rh/cedulasfiniquitos/update-cedula", cedula));
            var leida = (JObject)e.Enviar(HttpMethod.Get, "api/rh/cedulasfiniquitos/get-detail-id?itemID=" + id, null);
            Assert.Equal(new[] { ("Indemnización", 8400m), ("Prima de antigüedad", 1200.5m) }, Renglones(leida["conceptosNegociacion"]));
            Assert.Equal(new[] { ("ISR", 950m) }, Renglones(leida["conceptosIsr"]));

            // The second negotiation row is taken out of its list and sent in eliminar, so the
            // save must delete it rather than keep it.
            JToken prima = leida["conceptosNegociacion"][1];
            prima.Remove();
            leida["eliminar"] = new JArray(prima);
            JToken guardada = e.Enviar(HttpMethod.Post, "api/rh/cedulasfiniquitos/update-cedula", leida);
            // The response to the save already lacks the row; the reload confirms this and that
            // the ISR row is untouched.
            Assert.Equal(new[] { ("Indemnización", 8400m) }, Renglones(guardada["conceptosNegociacion"]));
            leida = (JObject)e.Enviar(HttpMethod.Get, "api/rh/cedulasfiniquitos/get-detail-id?itemID=" + id, null);
            Assert.Equal(new[] { ("Indemnización", 8400m) }, Renglones(leida["conceptosNegociacion"]));
            Assert.Equal(new[] { ("ISR", 950m) }, Renglones(leida["conceptosIsr"]));
        }

        /// <summary>
        /// Dos empleados nuevos por la API sin código ni empresa en su beneficiario y su deudor, y Luis (importado de ADAM, sin
        /// ellos) leído y vuelto a guardar: los tres se guardan con su beneficiario y su deudor en la empresa y sucursal del empleado.
        /// </summary>
        [Fact]
        public void EmpleadosSeGuardanConSuBeneficiarioYSuDeudor()
        {
            foreach (string n in new[] { "1", "2" })
            {
                var empleado = (JObject)e.Enviar(HttpMethod.Get, "api/rh/empleados/create", null);
                // The RFCs differ in the digit n: the first employee gets PERJ850501 and the
                // second PERJ850502, each followed by the first three characters of e.S.
                string rfc = "PERJ85050" + n + e.S.Substring(0, 3);
                empleado.Merge(new JObject
                {
                    ["code"] = e.Codigo(), ["idCompany"] = 1, ["idBranch"] = 1, ["sexo"] = "F", ["rfc"] = rfc, ["fechaNacimiento"] = new DateTime(1985, 5, 5),
                    ["fechaIngreso"] = new DateTime(2024, 1, 8), ["contribuyente"] = new JObject { ["rfc"] = rfc },
                    ["persona"] = new JObject { ["code"] = e.Codigo(), ["idCompany"] = 1, ["idBranch"] = 1, ["nombre"] = "Juana", ["apellidoPaterno"] = "Pérez" }
                });
                JToken guardado = e.Enviar(HttpMethod.Post, "api/rh/empleados/update", empleado);
                // Both the beneficiary and the debtor must come back in company 1 and branch 1,
                // though the payload gives neither.
                Assert.Equal((1, 1, 1, 1), ((int)guardado["beneficiario"]["idCompany"], (int)guardado["beneficiario"]["idBranch"], (int)guardado["deudor"]["idCompany"],
                    (int)guardado["deudor"]["idBranch"]));
            }
            // Con RFC propio de la corrida: de él toman su código el contribuyente, el beneficiario y el deudor.
            var luis = (JObject)e.Enviar(HttpMethod.Get, "api/rh/empleados/get-detail-id?itemID=" + e.IdLuis, null);
            // The chained assignment gives the employee and the taxpayer the same RFC.
            luis["rfc"] = luis["contribuyente"]["rfc"] = "GOPL910202" + e.S.Substring(0, 3);
            JToken deudor = e.Enviar(HttpMethod.Post, "api/rh/empleados/update", luis)["deudor"];
            Assert.Equal((1, 1), ((int)deudor["idCompany"], (int)deudor["idBranch"]));
        }

        /// <summary>El kárdex de asistencia del finiquito se pide al servidor de reportes (el sustituto) en la ruta de su configuración.</summary>
        [Fact]
        public void KardexDelFiniquitoSeImprimeEnElServidorDeReportes()
        {
            JToken pdf = e.Enviar(HttpMethod.Get, "api/rh/cedulasfiniquitos/load-kardex-asistencia?empleado=" + e.Ana + "&fechaIni=2024-03-04&fechaFin=2024-03-05", null);
            // The endpoint returns the PDF as a base64 string; decoding it as UTF-8 text is enough
            // to find the %PDF header and the employee value.
            string texto = Encoding.UTF8.GetString(Convert.FromBase64String((string)pdf));
            Assert.StartsWith("%PDF", texto);
            Assert.Contains(e.Ana, texto);
        }

        /// <summary>Un día del periodo marcado como borrado se quita al guardar la periodicidad, en lugar de volver a guardarse.</summary>
        [Fact]
        public void DiaBorradoDelPeriodoSeQuitaAlGuardarLaPeriodicidad()
        {
            JToken guardada = e.Guardar("api/rh/periodicidad-pago/", new JObject
            {
                ["nombre"] = "Semanal", ["descripcion"] = "Semanal", ["dias"] = 7,
                ["periodos"] = new JArray(new JObject
                {
                    ["codigo"] = "2024-11", ["nombre"] = "Semana 11", ["fechaIniPago"] = new DateTime(2024, 3, 11), ["fechaFinPago"] = new DateTime(2024, 3, 17),
                    ["fechaIniIncidencia"] = new DateTime(2024, 3, 11), ["fechaFinIncidencia"] = new DateTime(2024, 3, 17), ["state"] = "ADDED",
                    ["periodoDias"] = new JArray(new JObject { ["fechaIncidencia"] = new DateTime(2024, 3, 11), ["state"] = "ADDED" },
                        new JObject { ["fechaIncidencia"] = new DateTime(2024, 3, 15), ["feriado"] = true, ["state"] = "ADDED" })
                })
            });
            string detalle = "api/rh/periodicidad-pago/get-detail-id?itemID=" + RHEntorno.Id(guardada);
            var periodicidad = (JObject)e.Enviar(HttpMethod.Get, detalle, null);
            JToken periodo = periodicidad["periodos"][0];
            // Both days come back after the first save, including the holiday.
            Assert.Equal(2, periodo["periodoDias"].Count());

            periodo["state"] = "MODIFIED";
            // The period is marked MODIFIED and only the holiday day DELETED; after the update,
            // the reload must hold just the first day.
            periodo["periodoDias"].Single(d => (bool)d["feriado"])["state"] = "DELETED";
            e.Enviar(HttpMethod.Post, "api/rh/periodicidad-pago/update", periodicidad);

            JToken dias = e.Enviar(HttpMethod.Get, detalle, null)["periodos"][0]["periodoDias"];
            Assert.Equal(new DateTime(2024, 3, 11), (DateTime)Assert.Single(dias)["fechaIncidencia"]);
        }

        [Fact]
        public void CodigoRepetidoYCampoRequeridoSeRechazan()
        {
            string codigo = e.Codigo();
            e.Guardar("api/rh/motivos/", new JObject { ["code"] = codigo, ["nombre"] = "Olvido", ["descripcion"] = "Olvidó checar" });
            // The whole message is compared, including its arrow separators and the trailing
            // arrow.
            Assert.Equal("Error al guardar la información => Ya existe un elemento con el mismo código. => ",
                e.Error(HttpMethod.Post, "api/rh/motivos/update", new JObject { ["code"] = codigo, ["nombre"] = "Otro", ["idCompany"] = 1, ["idBranch"] = 1 }));
            // Campos builds an employee payload that the catalog round trip accepts. Blanking both
            // the employee's and the taxpayer's RFC leaves the RFC as the missing required field.
            JObject empleado = Campos("api/rh/empleados/", e.Codigo());
            empleado["rfc"] = "";
            empleado["contribuyente"]["rfc"] = "";
            Assert.Equal("Error al guardar la información => El RFC es un campo requerido. => ", e.Error(HttpMethod.Post, "api/rh/empleados/update", empleado));
        }
    }
}
