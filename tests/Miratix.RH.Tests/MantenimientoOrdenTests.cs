/*
 * Runs one maintenance work order through the HTTP API. A service requisition is filed and
 * advanced, and the order it yields is found by searching on the requisition. The order gets a
 * resource and a service document. A parts requisition on that service is refused without a
 * used-parts entry, then filed again with one and closed. Several steps are first tried while what
 * they need is still open and must fail. Closing the order is checked against labour and parts
 * totals and the equipment's last order, including after a reopen.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.RH.Tests
{
    /// <summary>
    /// Una orden de trabajo de punta a punta: la requisición de servicio crea la orden al aplicarse; el servicio de la orden
    /// lleva una requisición de refacciones que se surte y se cierra; el servicio se termina (mano de obra y refacciones) y la
    /// orden se cierra (totales y último servicio del equipo). Cada paso se niega mientras falta lo que pide.
    /// </summary>
    [Collection("Host")]
    public class MantenimientoOrdenTests
    {
        private const string Requisiciones = MantenimientoBase.Ruta + "requisiciones-servicios/", Ordenes = MantenimientoBase.Ruta + "ordenes/",
            Servicios = MantenimientoBase.Ruta + "ordenes-servicios/", Refacciones = MantenimientoBase.Ruta + "servicios-requisiciones-tit/";
        /// <summary>
        /// xUnit builds a new instance for each test, so this helper is made per test over the host
        /// that the Host collection shares.
        /// </summary>
        private readonly MantenimientoBase m;

        public MantenimientoOrdenTests(MiratixHost host)
        {
            m = new MantenimientoBase(host);
        }

        [Fact]
        public void RequisicionOrdenServiciosYCierre()
        {
            int equipo = m.IdEquipo(m.Grupo("Camioneta"), "ECO-" + MantenimientoBase.Codigo());
            string requisicion = (string)m.Documento(Requisiciones, new JObject { ["idEquipo"] = equipo, ["prioridad"] = 2, ["descripcion"] = "Ruido en frenos" })["identity"];
            // The search below depends on this advance to step 1 to give the requisition's row an
            // idOrden.
            m.Avanzar(Requisiciones, requisicion, 1);
            // The search filters on the requisition's ID; if no row comes back, indexing rows[0]
            // throws and the test stops here.
            string orden = (string)m.Enviar(HttpMethod.Post, Requisiciones + "search?idSucursal=1", new JObject
            {
                ["conditions"] = new JArray(new JObject { ["field"] = "ID", ["operator"] = "=", ["value"] = requisicion, ["valueType"] = "string" })
            })["rows"][0]["idOrden"];
            JObject o = m.Leer(Ordenes, orden);
            Assert.Equal(requisicion, (string)o["idRequisicionServicio"]);
            Assert.Equal(equipo, (int)o["idEquipo"]);
            m.Avanzar(Ordenes, orden, 1);
            m.Avanzar(Ordenes, orden, 2);

            // Its costoHora of 150 is the rate the labour cost is later checked against.
            int recurso = m.Id(MantenimientoBase.Ruta + "recursos/", new JObject { ["costoHora"] = 150 });
            m.Enviar(HttpMethod.Post, Ordenes + "asignar-recurso?idOrden=" + orden + "&idRecurso=" + recurso, null);
            int servicio = m.Id(MantenimientoBase.Ruta + "servicios/", new JObject { ["nombre"] = "Cambio de balatas", ["idServicioTipo"] = 1 });
            Assert.Contains(m.Enviar(HttpMethod.Get, MantenimientoBase.Ruta + "servicios/load-servicios?idOrden=" + orden, null), s => (int)s["id"] == servicio);
            // The start and end times are two and a half hours apart, which the test later expects
            // as tiempoTrabajado 2.5.
            string os = (string)m.Documento(Servicios, new JObject
            {
                ["idOrden"] = orden, ["idServicio"] = servicio, ["idResponsable"] = recurso,
                ["horaIni"] = "2026-01-10T08:00:00", ["horaFin"] = "2026-01-10T10:30:00"
            })["identity"];
            // The service stays at step 1 while its parts are handled; its step 2 is refused until
            // the parts requisition closes.
            m.Avanzar(Servicios, os, 1);

            // Balatas: 4 pedidas y surtidas, 3 utilizadas y 1 devuelta, al costo promedio del artículo predeterminado.
            int refaccion = m.Refaccion("Balata", m.Articulo("Balata", 85.5m), exigirDevolucion: true);
            string f = "2026-01-10T00:00:00";
            // Only entradaUsado differs between the two parts requisitions built here. The single
            // detail row has ID 0 and State ADDED, and asks for 4, supplies 4, uses 3 and returns
            // 1.
            JObject Partidas(string entradaUsado) => new JObject
            {
                ["idOrdenServicio"] = os, ["entradaUsado"] = entradaUsado, ["fechaOrdenServicio"] = f, ["fechaTraspasoTit"] = f,
                ["fechaTraspasoDevolucion"] = f, ["fechaEntradaUsado"] = f, ["fechaSalidaUtilizado"] = f,
                ["details"] = new JArray(new JObject
                {
                    ["ID"] = 0, ["IdRefaccion"] = refaccion, ["CantidadSolicitada"] = 4, ["CantidadSurtida"] = 4, ["CantidadUtilizada"] = 3,
                    ["CantidadDevuelta"] = 1, ["State"] = "ADDED"
                })
            };
            string sinUsados = (string)m.Documento(Refacciones, Partidas(""))["identity"];
            m.Avanzar(Refacciones, sinUsados, 1);
            // The part was made with exigirDevolucion, so with an empty entradaUsado step 1
            // succeeds but step 2 must be refused.
            Assert.False(m.Paso(Refacciones, sinUsados, 2).IsSuccessStatusCode, "La refacción exige la entrada de usados");
            m.Enviar(HttpMethod.Post, Refacciones + "previous-step?documentID=" + sinUsados, new JObject());
            Assert.Equal(0, (int)m.Leer(Refacciones, sinUsados)["status"]);

            string requisicionRefacciones = (string)m.Documento(Refacciones, Partidas("ENT-USADOS"))["identity"];
            // Right after filing, the detail row already carries the article's 85.5 as its unit
            // cost.
            Assert.Equal(85.5m, (decimal)m.Leer(Refacciones, requisicionRefacciones)["details"][0]["costo"]);
            Assert.False(m.Paso(Servicios, os, 2).IsSuccessStatusCode, "El servicio tiene una requisición sin cerrar");
            m.Avanzar(Refacciones, requisicionRefacciones, 1);
            m.Avanzar(Refacciones, requisicionRefacciones, 2);
            JObject cerrada = m.Leer(Refacciones, requisicionRefacciones);
            Assert.Equal(3m, (decimal)cerrada["cantidad"]);
            // Only the 3 used units count: 3 × 85.5 = 256.5; the returned unit adds nothing.
            Assert.Equal(256.5m, (decimal)cerrada["costo"]);

            Assert.False(m.Paso(Ordenes, orden, 3).IsSuccessStatusCode, "La orden tiene un servicio sin terminar");
            m.Avanzar(Servicios, os, 2);
            JObject terminado = m.Leer(Servicios, os);
            // Worked numbers: 2.5 hours × 150 per hour = 375 of labour, and 375 + 256.5 of parts =
            // 631.5 in total.
            Assert.Equal(2.5m, (decimal)terminado["tiempoTrabajado"]);
            Assert.Equal(375m, (decimal)terminado["costoManoObra"]);
            Assert.Equal(631.5m, (decimal)terminado["costoTotal"]);

            m.Avanzar(Ordenes, orden, 3);
            o = m.Leer(Ordenes, orden);
            Assert.Equal(256.5m, (decimal)o["costoRefacciones"]);
            Assert.Equal(631.5m, (decimal)o["costoTotal"]);
            Assert.Equal(orden, (string)o["equipo"]["ultOrdenServicio"]);
            // Once the order is closed, assigning a resource to it must produce an error.
            Assert.NotNull(m.Error(HttpMethod.Post, Ordenes + "asignar-recurso?idOrden=" + orden + "&idRecurso=" + recurso, null));

            // Reabrir la orden la quita como último servicio del equipo; refrescar las líneas de la sucursal no la devuelve.
            m.Enviar(HttpMethod.Post, Ordenes + "previous-step?documentID=" + orden, new JObject());
            // The refresh runs between the reopen and the read to show that it does not put the
            // reopened order back as the last one.
            m.Enviar(HttpMethod.Post, MantenimientoBase.Ruta + "equipos/refresh-lineas?idSucursal=1", null);
            Assert.Equal("", (string)m.Enviar(HttpMethod.Get, MantenimientoBase.Ruta + "equipos/get-detail-id?itemID=" + equipo, null)["ultOrdenServicio"]);
            m.Avanzar(Ordenes, orden, 3);
            m.Enviar(HttpMethod.Post, MantenimientoBase.Ruta + "equipos/refresh-lineas?idSucursal=1", null);
            Assert.Equal(orden, (string)m.Enviar(HttpMethod.Get, MantenimientoBase.Ruta + "equipos/get-detail-id?itemID=" + equipo, null)["ultOrdenServicio"]);
        }
    }
}
