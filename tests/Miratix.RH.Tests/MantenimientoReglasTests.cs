/*
 * Checks rules of the maintenance catalogs from outside, mostly through HTTP calls and, in one
 * test, through direct inserts into the database. Each test builds its own data with the shared
 * helper. It then expects either a specific error message or a stored result. The cases are a
 * rejected duplicate code or delete, one resource per employee, a capped number of license
 * activations, a parts tree filtered by equipment group, an equipment count over nested locations,
 * a tire history row, and a brand search narrowed by the current user's service types.
 */
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using Miratix.Data;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.RH.Tests
{
    /// <summary>
    /// Reglas de los catálogos de Mantenimiento que resuelve la base: código repetido, baja con referencias, empleado que ya
    /// es recurso, activaciones que permite una licencia, despiece por grupo de equipos, equipos por localización y marcas de
    /// los tipos de servicio que atiende el usuario.
    /// </summary>
    [Collection("Host")]
    public class MantenimientoReglasTests
    {
        private const string R = MantenimientoBase.Ruta;
        private readonly MantenimientoBase m;

        public MantenimientoReglasTests(MiratixHost host)
        {
            m = new MantenimientoBase(host);
        }

        [Fact]
        public void CodigoRepetidoYBajaDeUnGrupoConEquipos()
        {
            JObject grupo = m.Guardar(R + "equipos-grupos/", new JObject { ["nombre"] = "Montacargas" });
            JObject otro = m.Nuevo(R + "equipos-grupos/", new JObject { ["nombre"] = "Otro" });
            // The second group, not yet saved, takes the first one's code so that saving it runs
            // into the duplicate-code rule.
            otro["code"] = grupo["code"];
            Assert.Contains("Ya existe un elemento con el mismo código.", m.Error(HttpMethod.Post, R + "equipos-grupos/update", otro));

            // One equipment in the group is enough for the delete to be refused as having
            // references.
            m.IdEquipo((int)grupo["identity"], "MC-1", 2);
            Assert.Contains("No se puede eliminar éste elemento por que ya tiene referencias",
                m.Error(HttpMethod.Delete, R + "equipos-grupos/delete?itemID=" + grupo["identity"], null));
        }

        [Fact]
        public void UnEmpleadoEsUnSoloRecursoYLlevaSuNombre()
        {
            int empleado;
            // The person and the employee are inserted straight into the tables on one connection.
            // The finally block closes it even if an insert throws.
            IDbConnection conexion = DataServices.OpenConnection();
            try
            {
                var alta = new SentenceSQL("INSERT INTO dbo.Personas (Codigo, Nombre, ApellidoPat) VALUES (@Codigo, 'Rosa', 'Mecánica') RETURNING IdPersona", conexion, null);
                alta.Parameters.Add("@Codigo", DbType.String).Value = MantenimientoBase.Codigo();
                int persona = Convert.ToInt32(alta.GetScalar());
                alta = new SentenceSQL("INSERT INTO RH.Empleados (Codigo, IdEmpresa, IdSucursal, IdPersona) VALUES (@Codigo, 1, 1, @IdPersona) RETURNING IdEmpleado", conexion, null);
                alta.Parameters.Add("@Codigo", DbType.String).Value = MantenimientoBase.Codigo();
                alta.Parameters.Add("@IdPersona", DbType.Int32).Value = persona;
                empleado = Convert.ToInt32(alta.GetScalar());
            }
            finally
            {
                DataServices.CloseConnection(conexion);
            }
            // The resource gets only idEmpleado; the test expects its nombre to be filled from the
            // person's first name and paternal surname, giving Rosa Mecánica.
            JObject recurso = m.Guardar(R + "recursos/", new JObject { ["idEmpleado"] = empleado, ["costoHora"] = 120 });
            Assert.Equal("Rosa Mecánica", (string)recurso["nombre"]);
            // Saving the same resource again is accepted; only a second resource with that
            // employee must be refused.
            m.Enviar(HttpMethod.Post, R + "recursos/update", recurso);
            Assert.Contains("El empleado seleccionado ya está asignado a otro recurso.",
                m.Error(HttpMethod.Post, R + "recursos/update", m.Nuevo(R + "recursos/", new JObject { ["idEmpleado"] = empleado })));
        }

        [Fact]
        public void LaLicenciaLimitaLasActivacionesYSuDestino()
        {
            int tipo = m.Id(R + "tipos-licencias/", new JObject { ["nombre"] = "Por equipo", ["tipoDestino"] = "Equipo" });
            int grupo = m.Grupo("Laptop");
            int[] equipos = { m.IdEquipo(grupo, "LT-1", 4), m.IdEquipo(grupo, "LT-2", 4), m.IdEquipo(grupo, "LT-3", 4) };
            // The software starts with one activation for the first laptop. The final check
            // expects exactly two to be kept, matching the 2 passed to Licencia.
            JObject software = m.Guardar(R + "softwares/", new JObject
            {
                ["noVersion"] = "2024", ["licencia"] = m.Licencia(tipo, 2), ["requerimientos"] = new JArray(),
                ["activaciones"] = new JArray(new JObject { ["idDestinatario"] = equipos[0], ["tipoDestino"] = "E", ["State"] = "ADDED" })
            });
            string ruta = R + "softwares/get-detail-id?itemID=" + software["identity"];
            // Reads the stored software each time and replaces its activation list with a single
            // ADDED row, so each update tries to add one destination.
            JObject Activar(int destinatario, string tipoDestino)
            {
                JObject info = (JObject)m.Enviar(HttpMethod.Get, ruta, null);
                info["activaciones"] = new JArray(new JObject { ["idDestinatario"] = destinatario, ["tipoDestino"] = tipoDestino, ["State"] = "ADDED" });
                return info;
            }
            // The destination name is expected as the group name followed by the equipment key.
            Assert.Equal("Laptop LT-1", (string)Assert.Single(m.Enviar(HttpMethod.Get, ruta, null)["activaciones"])["nombreDestinatario"]);
            Assert.Contains("Error al actualizar las activaciones.", m.Error(HttpMethod.Post, R + "softwares/update", Activar(m.IdUsuario, "U")));
            m.Enviar(HttpMethod.Post, R + "softwares/update", Activar(equipos[1], "E"));
            // This third equipment activation is not asserted here; the check below shows it was
            // not stored.
            m.Error(HttpMethod.Post, R + "softwares/update", Activar(equipos[2], "E"));
            Assert.Equal(new[] { equipos[0], equipos[1] },
                m.Enviar(HttpMethod.Get, ruta, null)["activaciones"].Select(a => (int)a["idDestinatario"]).OrderBy(i => i));
        }

        [Fact]
        public void DespieceDelGrupoYEquiposDeUnaLocalizacion()
        {
            int grupo = m.Grupo("Tractocamión");
            // Motor belongs to the group, and Filtro hangs under Motor with no group of its own.
            // Chasis belongs to another group, so it must not appear.
            int motor = m.Id(R + "despiece/", new JObject { ["nombre"] = "Motor", ["idEquipoGrupo"] = grupo });
            m.Id(R + "despiece/", new JObject { ["nombre"] = "Filtro", ["idPadre"] = motor });
            m.Id(R + "despiece/", new JObject { ["nombre"] = "Chasis", ["idEquipoGrupo"] = m.Grupo("Otro") });
            JToken pieza = Assert.Single(m.Enviar(HttpMethod.Get, R + "despiece/load-piezas?idEmpresa=1&idPadre=0&idEquipoGrupo=" + grupo, null));
            JToken filtro = Assert.Single(pieza["children"]);
            // The child's path joins the names with a slash, and the child is expected to carry
            // its parent's group.
            Assert.Equal("Motor/Filtro", (string)filtro["namedPath"]);
            Assert.Equal(grupo, (int)filtro["idEquipoGrupo"]);

            int planta = m.Id(R + "localizaciones/", new JObject { ["nombre"] = "Planta" });
            int taller = m.Id(R + "localizaciones/", new JObject { ["nombre"] = "Taller", ["idPadre"] = planta });
            foreach (string eco in new[] { "TC-1", "TC-2" })
            {
                JObject equipo = MantenimientoBase.Equipo(grupo, eco);
                equipo["idLocalizacion"] = taller;
                m.Id(R + "equipos/", equipo);
            }
            // Both equipment sit in Taller, a child of Planta, yet Planta reports 2, so its count
            // includes child locations.
            Assert.Equal(2, (int)m.Enviar(HttpMethod.Get, R + "localizaciones/get-detail-id?itemID=" + planta, null)["cantidadEquipos"]);
        }

        /// <summary>La llanta nueva deja en el histórico su renglón con su propio id, su posición y su profundidad.</summary>
        [Fact]
        public void LlantaNuevaQuedaEnElHistoricoConSuId()
        {
            int posicion = m.Id(R + "llantas-posiciones/", new JObject { ["nombre"] = "Delantera izquierda" });
            int llanta = m.Id(R + "llantas/", new JObject
            {
                ["idLlantaPosicion"] = posicion, ["profundidad"] = 12.5m,
                ["pieza"] = MantenimientoBase.Anidado(new JObject
                {
                    ["equipo"] = MantenimientoBase.Equipo(m.Grupo("Llantas"), "LL-1"), ["idRefaccion"] = m.Refaccion("Llanta", m.Articulo("Llanta", 10))
                })
            });
            // A COUNT(*) equal to 1 rules out both a missing and a repeated history row.
            Assert.Equal(1, RHEntorno.Escalar("SELECT COUNT(*) FROM Maintenance.LlantasHist WHERE IdLlanta = @p0 AND IdLlantaPosicion = @p1 AND Profundidad = 12.5",
                llanta, posicion));
        }

        [Fact]
        public void ElUsuarioVeLasMarcasDeSusTiposDeServicio()
        {
            string nombre = "Marca " + MantenimientoBase.Codigo();
            // Both brands share one unique name but hang from different service types, so before
            // any membership the search finds both.
            int[] tipos = { m.Id(R + "servicios-tipos/", new JObject { ["nombre"] = "Refrigeración" }), m.Id(R + "servicios-tipos/", new JObject { ["nombre"] = "Industrial" }) };
            foreach (int tipo in tipos)
                m.Id("api/maintenance/marcas/", new JObject { ["nombre"] = nombre, ["idServicioTipo"] = tipo });
            string buscar = "api/maintenance/marcas/search-marca?idBranch=1&idServicioTipo=0&keyword=" + nombre;
            Assert.Equal(2, m.Enviar(HttpMethod.Get, buscar, null).Count());

            // Making the current user a member of the first type narrows the brand search to one
            // row and the type list to that type.
            m.Enviar(HttpMethod.Post, R + "servicios-tipos/add-members?idTipoServicio=" + tipos[0], new JArray(new JObject { ["ID"] = m.IdUsuario }));
            try
            {
                Assert.Single(m.Enviar(HttpMethod.Get, buscar, null));
                Assert.Contains(m.Enviar(HttpMethod.Get, R + "servicios-tipos/load-list", null), t => (int)t["id"] == tipos[0]);
                Assert.DoesNotContain(m.Enviar(HttpMethod.Get, R + "servicios-tipos/load-list", null), t => (int)t["id"] == tipos[1]);
            }
            finally
            {
                // The membership is removed even when an assertion fails, so the user does not
                // stay tied to the type for later tests on the same host.
                m.Enviar(HttpMethod.Delete, R + "servicios-tipos/remove-member?idTipoServicio=" + tipos[0] + "&idUsuario=" + m.IdUsuario, null);
            }
        }
    }
}
