/*
 * Runs a standard round trip over each Maintenance controller listed in the theory data, building
 * any nested data it needs through MantenimientoBase first. The route's third segment selects the
 * extra fields in Requeridos. The kind selects one of two paths: the catalog path (create, read,
 * keyword and filtered search, deactivate, optional hierarchy checks, delete) or the document path
 * (create, read, search by id, delete). Two further facts cover editing a saved application
 * version and rejecting a repeated version number, and saving a parts requisition linked to a
 * service order.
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
    /// Vuelta estándar por cada controlador de catálogo, jerarquía y documento de Mantenimiento (010): alta con los campos que
    /// el código exige, lectura, búsquedas, cambio de estatus y baja (los documentos: alta, lectura, búsqueda y baja del borrador).
    /// </summary>
    [Collection("Host")]
    public class MantenimientoControladoresTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test signs in again through its own
        /// MantenimientoBase.
        /// </summary>
        private readonly MantenimientoBase m;

        public MantenimientoControladoresTests(MiratixHost host)
        {
            m = new MantenimientoBase(host);
        }

        /// <summary>
        /// Cat runs the catalog round trip, Hie runs the same round trip plus hierarchy checks, and
        /// Doc runs the document round trip.
        /// </summary>
        [Theory]
        [InlineData("api/maintenance/dispositivos/", "Cat")]
        [InlineData("api/maintenance/marcas/", "Cat")]
        [InlineData("api/mantenimiento/aplicaciones/", "Cat")]
        [InlineData("api/mantenimiento/causas-bajas/", "Cat")]
        [InlineData("api/mantenimiento/complementos/", "Cat")]
        [InlineData("api/mantenimiento/configuraciones/", "Cat")]
        [InlineData("api/mantenimiento/dispositivos/", "Cat")]
        [InlineData("api/mantenimiento/dispositivos-grupos/", "Cat")]
        [InlineData("api/mantenimiento/equipos/", "Cat")]
        [InlineData("api/mantenimiento/equipos-grupos/", "Cat")]
        [InlineData("api/mantenimiento/equipos-industriales-grupos/", "Cat")]
        [InlineData("api/mantenimiento/equipos-informatica/", "Cat")]
        [InlineData("api/mantenimiento/equipos-informatica-grupos/", "Cat")]
        [InlineData("api/mantenimiento/equipos-informatica-tipos/", "Cat")]
        [InlineData("api/mantenimiento/equiposindustriales/", "Cat")]
        [InlineData("api/mantenimiento/licencias/", "Cat")]
        [InlineData("api/mantenimiento/llantas/", "Cat")]
        [InlineData("api/mantenimiento/llantas-modelos/", "Cat")]
        [InlineData("api/mantenimiento/llantas-posiciones/", "Cat")]
        [InlineData("api/mantenimiento/localizaciones-tipos/", "Cat")]
        [InlineData("api/mantenimiento/piezas/", "Cat")]
        [InlineData("api/mantenimiento/politicas/", "Cat")]
        [InlineData("api/mantenimiento/propietarios/", "Cat")]
        [InlineData("api/mantenimiento/recursos/", "Cat")]
        [InlineData("api/mantenimiento/redes-telefonicas/", "Cat")]
        [InlineData("api/mantenimiento/refacciones/", "Cat")]
        [InlineData("api/mantenimiento/refrigeradores/", "Cat")]
        [InlineData("api/mantenimiento/refrigeradores-grupos/", "Cat")]
        [InlineData("api/mantenimiento/servicios/", "Cat")]
        [InlineData("api/mantenimiento/servicios-tipos/", "Cat")]
        [InlineData("api/mantenimiento/sistemas/", "Cat")]
        [InlineData("api/mantenimiento/sistemas-operativos/", "Cat")]
        [InlineData("api/mantenimiento/softwares/", "Cat")]
        [InlineData("api/mantenimiento/softwares-contactos/", "Cat")]
        [InlineData("api/mantenimiento/talleres/", "Cat")]
        [InlineData("api/mantenimiento/tipos-combustible/", "Cat")]
        [InlineData("api/mantenimiento/tipos-documento/", "Cat")]
        [InlineData("api/mantenimiento/tipos-licencias/", "Cat")]
        [InlineData("api/mantenimiento/tipos-ordenes/", "Cat")]
        [InlineData("api/mantenimiento/tiposmotor/", "Cat")]
        [InlineData("api/mantenimiento/tipostransmision/", "Cat")]
        [InlineData("api/mantenimiento/vehiculos/", "Cat")]
        [InlineData("api/mantenimiento/vehiculosgrupos/", "Cat")]
        [InlineData("api/mantenimiento/despiece/", "Hie")]
        [InlineData("api/mantenimiento/localizaciones/", "Hie")]
        [InlineData("api/mantenimiento/paqueterias/", "Hie")]
        [InlineData("api/mantenimiento/requisiciones-servicios/", "Doc")]
        [InlineData("api/mantenimiento/ordenes/", "Doc")]
        [InlineData("api/mantenimiento/ordenes-servicios/", "Doc")]
        [InlineData("api/mantenimiento/servicios-requisiciones-tit/", "Doc")]
        public void VueltaEstandar(string ruta, string tipo)
        {
            // Splitting on '/' puts the controller name at index 2; for example,
            // api/mantenimiento/llantas-modelos/ gives llantas-modelos, and
            // api/maintenance/dispositivos/ gives dispositivos, the same case as the mantenimiento
            // route.
            JObject campos = Requeridos(ruta.Split('/')[2]);
            if (tipo == "Doc")
                VueltaDocumento(ruta, campos);
            else
                VueltaCatalogo(ruta, campos, tipo == "Hie");
        }

        [Fact]
        public void VersionGuardadaDeUnaAplicacionCambiaDeNumero_YUnNumeroRepetidoSeRechaza()
        {
            const string ruta = MantenimientoBase.Ruta + "aplicaciones/";
            JObject aplicacion = m.Guardar(ruta, new JObject
            {
                ["nombre"] = "Preventa", ["versiones"] = new JArray(new JObject { ["versionAplicacion"] = "1.0", ["State"] = "ADDED" })
            });
            // Exactly one version must come back from the first save; that saved object is then
            // edited and resent.
            var version = (JObject)Assert.Single(aplicacion["versiones"]);
            // The returned lowercase state property is removed and State is set to MODIFIED, so
            // the row is sent as a change to the existing version.
            version.Remove("state");
            version["versionAplicacion"] = "1.1";
            version["State"] = "MODIFIED";
            JObject guardada = (JObject)m.Enviar(HttpMethod.Post, ruta + "update", aplicacion);
            // There is still a single version and it now reads 1.1, so the edit replaced the
            // version instead of adding one.
            Assert.Equal("1.1", (string)Assert.Single(guardada["versiones"])["versionAplicacion"]);

            // Replacing the list with a new ADDED 1.1 repeats the number just saved, and the
            // server must reject it with the quoted message.
            guardada["versiones"] = new JArray(new JObject { ["versionAplicacion"] = "1.1", ["State"] = "ADDED" });
            Assert.Contains("La versión 1.1 ya se encuentra registrada", m.Error(HttpMethod.Post, ruta + "update", guardada));
        }

        [Fact]
        public void RequisicionDeRefaccionesNuevaSinFechasDeTraspasoEntradaNiSalidaSeGuarda()
        {
            const string ruta = MantenimientoBase.Ruta + "servicios-requisiciones-tit/";
            // A service order is first saved on a new order, which itself is saved on new
            // equipment.
            string os = (string)m.Documento(MantenimientoBase.Ruta + "ordenes-servicios/", new JObject { ["idOrden"] = Orden() })["identity"];
            // Only idOrdenServicio is sent, without the transfer, entry and exit dates that
            // Requeridos supplies for the same controller.
            string id = (string)m.Documento(ruta, new JObject { ["idOrdenServicio"] = os })["identity"];
            Assert.Equal(os, (string)m.Leer(ruta, id)["idOrdenServicio"]);
        }

        private void VueltaCatalogo(string ruta, JObject campos, bool jerarquia)
        {
            // A default name is added only when Requeridos did not supply one.
            if (campos["nombre"] == null)
                campos["nombre"] = "Nombre de prueba";
            JObject info = m.Nuevo(ruta, campos);
            // The code is taken from the merged object before saving, so the item can be found by
            // it afterwards.
            string codigo = (string)info["code"];
            int id = (int)m.Enviar(HttpMethod.Post, ruta + "update", info)["identity"];
            Assert.Equal(codigo, (string)m.Enviar(HttpMethod.Get, ruta + "get-detail-id?itemID=" + id, null)["code"]);
            // The keyword search on the code must include the new id among its results.
            Assert.Contains(m.Enviar(HttpMethod.Get, ruta + "search-keyword?idBranch=1&keyword=" + codigo, null), r => (int)r["id"] == id);
            // The filtered search on Codigo must return exactly one row, and that row must be the
            // new item.
            Assert.Equal(id, (int)Assert.Single(m.Enviar(HttpMethod.Post, ruta + "search?idBranch=1", Condicion("Codigo", codigo))["rows"])["id"]);
            m.Enviar(HttpMethod.Post, ruta + "change-status?itemID=" + id + "&active=false", null);
            // After change-status with active=false, the detail must report the item as inactive.
            Assert.False((bool)m.Enviar(HttpMethod.Get, ruta + "get-detail-id?itemID=" + id, null)["active"]);
            if (jerarquia)
            {
                // idParent 0 is used as the root level, where an item saved without a parent is
                // expected to appear.
                Assert.Contains(m.Enviar(HttpMethod.Get, ruta + "children?idCompany=1&idParent=0", null), n => (int)n["identity"] == id);
                Assert.Contains(m.Enviar(HttpMethod.Get, ruta + "load-hierarchy?idCompany=1&idParent=0", null), n => (int)n["identity"] == id);
            }
            m.Enviar(HttpMethod.Delete, ruta + "delete?itemID=" + id, null);
            // After deletion, reading the detail must fail.
            m.Error(HttpMethod.Get, ruta + "get-detail-id?itemID=" + id, null);
        }

        private void VueltaDocumento(string ruta, JObject campos)
        {
            string id = (string)m.Documento(ruta, campos)["identity"];
            JObject leido = m.Leer(ruta, id);
            // A newly saved document is expected to have status 1.
            Assert.Equal(1, (int)leido["status"]);
            // A search with an ID condition must return exactly the new document.
            Assert.Equal(id, (string)Assert.Single(m.Enviar(HttpMethod.Post, ruta + "search?idSucursal=1", Condicion("ID", id))["rows"])["id"]);
            m.Enviar(HttpMethod.Delete, ruta + "delete?documentID=" + id, null);
            m.Error(HttpMethod.Get, ruta + "get-detail?documentID=" + id, null);
        }

        /// <summary>
        /// Builds one equality condition typed as string, with paging off so every match comes back
        /// in rows.
        /// </summary>
        private static JObject Condicion(string campo, string valor)
        {
            return new JObject
            {
                ["conditions"] = new JArray(new JObject { ["field"] = campo, ["operator"] = "=", ["value"] = valor, ["valueType"] = "string" }),
                ["paged"] = false
            };
        }

        /// <summary>
        /// Campos que el código exige además del código y la empresa: los catálogos anidados que guarda o carga con el elemento.
        /// </summary>
        private JObject Requeridos(string controlador)
        {
            // A fixed date keeps the payloads independent of the clock.
            string fecha = "2026-01-10T00:00:00";
            switch (controlador)
            {
                case "dispositivos": case "equipos-informatica": case "equiposindustriales": case "vehiculos":
                    // Equipment controllers need a nested equipo on a newly created group.
                    return new JObject { ["equipo"] = MantenimientoBase.Equipo(m.Grupo("Grupo"), "E-1") };
                case "refrigeradores":
                    return new JObject { ["equipo"] = MantenimientoBase.Equipo(m.Grupo("Grupo"), "R-1"), ["fechaCompra"] = fecha };
                case "dispositivos-grupos": case "equipos-industriales-grupos": case "equipos-informatica-grupos": case "refrigeradores-grupos":
                case "vehiculosgrupos": case "llantas-modelos":
                    // Group catalogs and tire models need a nested grupoEquipos carrying its own
                    // code and company.
                    return new JObject { ["grupoEquipos"] = MantenimientoBase.Anidado(new JObject { ["nombre"] = "Grupo" }) };
                case "equipos":
                    // equipos receives the equipment fields at the top level instead of nested.
                    return MantenimientoBase.Equipo(m.Grupo("Grupo"), "E-2");
                case "licencias":
                    return m.Licencia(TipoLicencia());
                case "softwares":
                    return new JObject { ["licencia"] = m.Licencia(TipoLicencia()), ["requerimientos"] = new JArray() };
                case "complementos":
                    // complementos need a saved software, which brings its own licence, plus a
                    // second licence for the add-on; each Licencia call creates a new brand and
                    // system.
                    return new JObject { ["idSoftware"] = Software(), ["licencia"] = m.Licencia(TipoLicencia()) };
                case "sistemas":
                    return new JObject { ["idMarca"] = m.Id("api/maintenance/marcas/", new JObject { ["nombre"] = "Marca" }) };
                case "propietarios": case "softwares-contactos":
                    // The nested persona carries only a code, company and branch.
                    return new JObject { ["nombre"] = "Contacto", ["persona"] = MantenimientoBase.Anidado(new JObject()) };
                case "refacciones":
                    return new JObject
                    {
                        ["articulos"] = new JArray(new JObject { ["idArticuloStock"] = m.Articulo("Artículo", 10), ["predeterminado"] = true, ["State"] = "ADDED" })
                    };
                case "piezas":
                    // piezas need a nested equipment, a saved spare part on a new article with
                    // cost 10, and a refaccion object with idServicioTipo 1.
                    return new JObject
                    {
                        ["equipo"] = MantenimientoBase.Equipo(m.Grupo("Grupo"), "P-1"), ["idRefaccion"] = m.Refaccion("Refacción", m.Articulo("Artículo", 10)),
                        ["refaccion"] = new JObject { ["idServicioTipo"] = 1 }
                    };
                case "llantas":
                    // llantas nest three levels: the tire holds a pieza, and the pieza holds an
                    // equipo; the tire also gets a newly created position.
                    return new JObject
                    {
                        ["idLlantaPosicion"] = m.Id(MantenimientoBase.Ruta + "llantas-posiciones/", new JObject { ["nombre"] = "Posición" }),
                        ["pieza"] = MantenimientoBase.Anidado(new JObject
                        {
                            ["equipo"] = MantenimientoBase.Equipo(m.Grupo("Grupo"), "L-1"), ["idRefaccion"] = m.Refaccion("Llanta", m.Articulo("Artículo", 10))
                        })
                    };
                case "requisiciones-servicios": case "ordenes":
                    // Both document kinds need the id of saved equipment.
                    return new JObject { ["idEquipo"] = m.IdEquipo(m.Grupo("Grupo"), "D-1") };
                case "ordenes-servicios":
                    return new JObject { ["idOrden"] = Orden() };
                case "servicios-requisiciones-tit":
                    // The requisition is given a newly saved service order and every date field
                    // set to the same date.
                    return new JObject
                    {
                        ["idOrdenServicio"] = (string)m.Documento(MantenimientoBase.Ruta + "ordenes-servicios/", new JObject { ["idOrden"] = Orden() })["identity"],
                        ["fechaOrdenServicio"] = fecha, ["fechaTraspasoTit"] = fecha, ["fechaTraspasoDevolucion"] = fecha, ["fechaEntradaUsado"] = fecha,
                        ["fechaSalidaUtilizado"] = fecha
                    };
                default:
                    // Other controllers get no extra fields, so VueltaCatalogo adds only the
                    // default name.
                    return new JObject();
            }
        }

        private int TipoLicencia()
        {
            // Each call creates a new licence type with tipoDestino E.
            return m.Id(MantenimientoBase.Ruta + "tipos-licencias/", new JObject { ["nombre"] = "Por equipo", ["tipoDestino"] = "E" });
        }

        private int Software()
        {
            // Saves a new software with its own new licence and an empty requirements list, and
            // returns its id.
            return m.Id(MantenimientoBase.Ruta + "softwares/", new JObject { ["licencia"] = m.Licencia(TipoLicencia()), ["requerimientos"] = new JArray() });
        }

        private string Orden()
        {
            // Saves new equipment and an order on it, and returns the order's document identity
            // string.
            return (string)m.Documento(MantenimientoBase.Ruta + "ordenes/", new JObject { ["idEquipo"] = m.IdEquipo(m.Grupo("Grupo"), "O-1") })["identity"];
        }
    }
}
