/*
 * Drives the general ledger end to end over HTTP. A random-year exercise is opened with workflow
 * step 1, which yields its twelve periods. March is opened, a balanced póliza is saved and posted
 * with steps 1 and 2, and the balances on the accounts, the group parent, the póliza detail and
 * the period are then checked. Stepping back undoes the posting and stepping forward redoes it.
 * Closing the exercise is refused until every period is closed, and after that a later póliza can
 * no longer post. The other tests cover a July–June exercise, validation messages, the export log
 * and associations. They all rely on GuardarPoliza, which builds a two-row póliza balanced by
 * construction.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.Contabilidad.Tests
{
    /// <summary>
    /// Contabilidad de punta a punta: ejercicio nuevo y abierto (sus periodos), periodo abierto, póliza guardada y afectada
    /// (saldos de la cuenta y de su padre, cargos del periodo), desafectada al regresar, periodos y ejercicio cerrados.
    /// </summary>
    [Collection("Host")]
    public class ContaLedgerTests
    {
        /// <summary>
        /// Base routes for exercises and póliza headers. Paso appends /next-step to these.
        /// </summary>
        private const string Ejercicios = "api/contabilidad/ejercicios", Polizas = "api/contabilidad/polizas-tit";
        private readonly ContaApi api;

        public ContaLedgerTests(MiratixHost host) { api = new ContaApi(host.Entrar()); }

        [Fact]
        public void Ejercicio_Poliza_Saldos_Cierre()
        {
            // The year falls between 3000 and 7999, so the exercise and its periods do not overlap
            // earlier runs or real data.
            int anio = 3000 + System.Random.Shared.Next(5000);
            var ejercicio = (JObject)api.Get(Ejercicios + "/create");
            ejercicio["idSucursal"] = 1; ejercicio["nombre"] = "Ejercicio " + anio;
            ejercicio["fechaIni"] = anio + "-01-01T00:00:00Z"; ejercicio["fechaFin"] = anio + "-12-31T00:00:00Z";
            string idEjercicio = (string)api.Post(Ejercicios + "/update", ejercicio)["identity"];
            // Step 1 opens the exercise, and its periods must exist right after this call.
            api.Paso(Ejercicios, idEjercicio, 1);

            JArray periodos = (JArray)api.Get("api/contabilidad/empresas/cargar-periodos?IdEjercicio=" + idEjercicio + "&SoloAbiertos=false");
            // The exercise must have exactly months 1 to 12, in that order.
            Assert.Equal(Enumerable.Range(1, 12), periodos.Select(p => (int)p["idMes"]));
            string marzo = (string)periodos.First(p => (int)p["idMes"] == 3)["id"];
            // Only March is opened. The póliza below is dated inside it, while the other periods
            // stay unopened.
            api.Paso("api/contabilidad/periodos", marzo, 1);

            // Activo is a root group account that cannot take postings (afectable is false). Caja
            // is a posting account under Activo, and Capital is a root posting account of type 3.
            int activo = api.Cuenta("Activo", 0, 1, false), caja = api.Cuenta("Caja", activo, 1, true), capital = api.Cuenta("Capital", 0, 3, true);
            // Dated 15 March so that it lands in the only open period: 1500.25 is charged to Caja
            // and credited to Capital.
            string poliza = GuardarPoliza(anio + "-03-15T12:00:00Z", caja, capital, 1500.25m);
            api.Paso(Polizas, poliza, 1);
            // Step 1 alone does not post. The balances are checked only after step 2.
            api.Paso(Polizas, poliza, 2);

            Assert.Equal(1500.25m, api.Saldo(caja));
            // Activo holds no postings of its own, so its 1500.25 can only come from its child
            // Caja.
            Assert.Equal(1500.25m, api.Saldo(activo));
            Assert.Equal(1500.25m, api.Saldo(capital));
            JObject leida = (JObject)api.Get(Polizas + "/get-detail?documentID=" + poliza);
            // The host assigns the period from fechaAfectacion, so the póliza must point at the
            // March period opened above.
            Assert.Equal(marzo, (string)leida["idPeriodo"]);
            Assert.Equal(1500.25m, (decimal)leida["details"].First(d => (int)d["idCuenta"] == caja)["saldoFin"]);
            periodos = (JArray)api.Get("api/contabilidad/empresas/cargar-periodos?IdEjercicio=" + idEjercicio + "&SoloAbiertos=true");
            // With SoloAbiertos=true only March is listed, so Single applies, and its cargos equal
            // the posted charge.
            Assert.Equal(1500.25m, (decimal)periodos.Single()["cargos"]);

            // Stepping back from the posted state must return Caja to zero. Posting again with
            // step 2 must restore the parent's roll-up.
            api.Post(Polizas + "/previous-step?documentID=" + poliza);
            Assert.Equal(0m, api.Saldo(caja));
            api.Paso(Polizas, poliza, 2);
            Assert.Equal(1500.25m, api.Saldo(activo));

            // Closing the exercise (step 2) is rejected while any period is still open.
            Assert.Contains("existen periodos sin cerrar", api.Error(Ejercicios + "/next-step?documentID=" + idEjercicio + "&idWorkflowStep=2"));
            // Every period is closed, including those that were never opened, before step 2 is
            // retried.
            foreach (JToken p in api.Get("api/contabilidad/empresas/cargar-periodos?IdEjercicio=" + idEjercicio + "&SoloAbiertos=false"))
                api.Post("api/contabilidad/empresas/cerrar-periodo?IdPeriodo=" + (string)p["id"]);
            api.Paso(Ejercicios, idEjercicio, 2);
            Assert.Equal("C", (string)api.Get(Ejercicios + "/get-detail?documentID=" + idEjercicio)["estatus"]);

            // Dated in April of the now closed exercise. Step 1 is still accepted, but step 2
            // fails and Caja keeps 1500.25.
            string tardia = GuardarPoliza(anio + "-04-01T12:00:00Z", caja, capital, 10m);
            api.Paso(Polizas, tardia, 1);
            Assert.Contains("Error al avanzar al paso 2", api.Error(Polizas + "/next-step?documentID=" + tardia + "&idWorkflowStep=2"));
            Assert.Equal(1500.25m, api.Saldo(caja));
        }

        [Fact]
        public void Ejercicio_DeJulioAJunio_AbreSusDocePeriodos()
        {
            int anio = 3000 + System.Random.Shared.Next(5000);
            var ejercicio = (JObject)api.Get(Ejercicios + "/create");
            ejercicio["idSucursal"] = 1; ejercicio["nombre"] = "Ejercicio fiscal " + anio;
            // The exercise runs from 1 July of the random year to 30 June of the next.
            ejercicio["fechaIni"] = anio + "-07-01T00:00:00Z"; ejercicio["fechaFin"] = (anio + 1) + "-06-30T00:00:00Z";
            string idEjercicio = (string)api.Post(Ejercicios + "/update", ejercicio)["identity"];
            api.Paso(Ejercicios, idEjercicio, 1);

            // De julio a diciembre del primer año y de enero a junio del siguiente.
            JArray periodos = (JArray)api.Get("api/contabilidad/empresas/cargar-periodos?IdEjercicio=" + idEjercicio + "&SoloAbiertos=false");
            // Both sides are sorted, so only the set of months is compared, not the order in which
            // they are returned.
            Assert.Equal(Enumerable.Range(7, 6).Concat(Enumerable.Range(1, 6)).OrderBy(m => m), periodos.Select(p => (int)p["idMes"]).OrderBy(m => m));
            // June's period must start in the second calendar year, anio + 1.
            Assert.Equal(anio + 1, ((DateTime)periodos.Single(p => (int)p["idMes"] == 6)["fechaIni"]).Year);
        }

        [Fact]
        public void Poliza_SinDivisaODescuadrada_EsRechazada()
        {
            var poliza = (JObject)api.Get(Polizas + "/create");
            // Only the branch is set, so the missing currency is the first rule to fail.
            poliza["idSucursal"] = 1;
            Assert.Contains("No se ha establecido la divisa de la póliza", api.Error(Polizas + "/update", poliza));

            poliza["idDivisa"] = 1;
            // A charge of 10 against a credit of 9 on the same account leaves the póliza
            // unbalanced by 1.
            poliza["details"] = new JArray(Renglon(1, "C", 10m), Renglon(1, "A", 9m));
            Assert.Contains("Los montos de la poliza no cuadran", api.Error(Polizas + "/update", poliza));
        }

        [Fact]
        public void MarcarExportacion_ContestaTrueYDejaSuRenglonEnElLog()
        {
            string poliza = PolizaDeHoy(out _);
            // Status and message go in the query string with an empty JSON body, and the answer
            // must be true.
            Assert.True((bool)api.Post(Polizas + "/marcar-exportacion?IdPolizaTit=" + poliza + "&status=Exportado&mensaje=Exportada"));
            // Exactly one log row is expected, carrying the message that was just sent.
            Assert.Equal("Exportada", (string)((JArray)api.Get(Polizas + "/load-log?IdPolizaTit=" + poliza)).Single()["mensaje"]);
        }

        [Fact]
        public void AddAsociacion_GuardaSuSerieYSuFolio()
        {
            string poliza = PolizaDeHoy(out int caja);
            // The association key comes from Asociacion, with the series and folio added on top.
            Assert.True((bool)api.Post(Polizas + "/add-asociacion?" + Asociacion(poliza, caja) + "&IdCFDSerie=1&Folio=4711"));
            JToken asociacion = ((JArray)api.Get(Polizas + "/load-asociaciones?IdPolizaTit=" + poliza)).Single();
            // Both values are read as long and compared together.
            Assert.Equal(new[] { 1L, 4711L }, new[] { (long)asociacion["idCFDSerie"], (long)asociacion["folio"] });
        }

        [Fact]
        public void RemoveAsociacion_ContestaTrueYLaQuita()
        {
            // The key string is built once and reused, so the remove targets the same row, GUID
            // included, that the add created.
            string poliza = PolizaDeHoy(out int caja), asociacion = Asociacion(poliza, caja);
            api.Post(Polizas + "/add-asociacion?" + asociacion + "&IdCFDSerie=1&Folio=4712");
            Assert.True((bool)api.Post(Polizas + "/remove-asociacion?" + asociacion));
            Assert.Empty((JArray)api.Get(Polizas + "/load-asociaciones?IdPolizaTit=" + poliza));
        }

        /// <summary>
        /// Creates fresh root Caja and Capital accounts and saves a 100 póliza dated today at noon
        /// UTC. The póliza is not advanced. Caja is returned through the out parameter.
        /// </summary>
        private string PolizaDeHoy(out int caja)
        {
            caja = api.Cuenta("Caja", 0, 1, true);
            return GuardarPoliza(System.DateTime.Today.ToString("yyyy-MM-dd") + "T12:00:00Z", caja, api.Cuenta("Capital", 0, 3, true), 100m);
        }

        /// <summary>
        /// Builds the association key: today's date, the account, Consecutivo 1 and a new
        /// upper-case GUID. Each call yields a different uuid.
        /// </summary>
        private static string Asociacion(string poliza, int idCuenta)
        {
            return "IdPolizaTit=" + poliza + "&FechaSys=" + System.DateTime.Today.ToString("yyyy-MM-dd") + "&IdCuenta=" + idCuenta +
                "&Consecutivo=1&uuid=" + System.Guid.NewGuid().ToString().ToUpper();
        }

        /// <summary>
        /// Both rows carry the same importe, once as charge and once as credit, so every póliza
        /// built here is balanced. Divisa 1 avoids the missing-currency rejection.
        /// </summary>
        private string GuardarPoliza(string fecha, int cargo, int abono, decimal importe)
        {
            var poliza = (JObject)api.Get(Polizas + "/create");
            poliza["idSucursal"] = 1; poliza["idDivisa"] = 1; poliza["idPolizaTipo"] = 3; poliza["concepto"] = "Aportación";
            poliza["fechaAfectacion"] = fecha;
            poliza["details"] = new JArray(Renglon(cargo, "C", importe), Renglon(abono, "A", importe));
            return (string)api.Post(Polizas + "/update", poliza)["identity"];
        }

        /// <summary>
        /// An id of 0 with state ADDED marks a new detail row. The afectador is "C" for the charge
        /// row and "A" for the credit row, as GuardarPoliza uses them.
        /// </summary>
        private static JObject Renglon(int idCuenta, string afectador, decimal importe)
        {
            return new JObject { ["id"] = 0, ["state"] = "ADDED", ["idCuenta"] = idCuenta, ["afectador"] = afectador, ["importe"] = importe };
        }
    }
}
