/*
 * Exercises kernel endpoints over HTTP, with one logged-in client per test instance that is
 * disposed after each test, while the host is shared through the "Host" collection. Pedir checks
 * for success and returns JSON or null, and Error checks for failure and returns the raw body.
 * Guardar completes an item and saves it through /update, returning its identity. The tests cover
 * catalog round trips, validation messages, module hierarchy moves, menus granted directly and
 * through a group, calendar working days, report retrieval, messages and registered assemblies.
 * Broadcast tests also set up and read rows by direct SQL on the connection string the host sets.
 * Random codes keep reruns from colliding with rows already in the shared database.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Miratix.Web.Tests
{
    /// <summary>
    /// Objetos del kernel (009) por HTTP: catálogos y jerarquías de seguridad, general y notificación, accesos a
    /// procesos y políticas, calendarios y la difusión de eventos.
    /// </summary>
    [Collection("Host")]
    public class KernelTests : IDisposable
    {
        /// <summary>
        /// Own client per test instance; Dispose releases it, but the factory behind it belongs to
        /// the shared host.
        /// </summary>
        private readonly HttpClient client;

        public KernelTests(MiratixHost host)
        {
            client = host.Entrar();
        }

        public void Dispose()
        {
            client.Dispose();
        }

        /// <summary>
        /// Returns "K" plus the first 8 hex digits of a new Guid, 9 characters in all. It is used
        /// for codes, action tags and references, so reruns avoid the duplicate-code rule checked
        /// in the Procesos test.
        /// </summary>
        private static string Codigo()
        {
            return "K" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// Unlike the documents test helper, an empty body is accepted and yields null, and any
        /// JSON token is returned, so arrays work. Callers that index the result would throw on
        /// null.
        /// </summary>
        private JToken Pedir(HttpMethod metodo, string ruta, JToken cuerpo = null)
        {
            var solicitud = new HttpRequestMessage(metodo, ruta);
            if (cuerpo != null)
                solicitud.Content = new StringContent(cuerpo.ToString(), Encoding.UTF8, "application/json");
            HttpResponseMessage r = client.SendAsync(solicitud).Result;
            string texto = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, metodo + " " + ruta + ": " + texto);
            return texto == string.Empty ? null : JToken.Parse(texto);
        }

        /// <summary>
        /// Requires a body and a non-success status, and returns the raw error text so callers can
        /// match a message with Assert.Contains.
        /// </summary>
        private string Error(HttpMethod metodo, string ruta, JToken cuerpo)
        {
            var solicitud = new HttpRequestMessage(metodo, ruta) { Content = new StringContent(cuerpo.ToString(), Encoding.UTF8, "application/json") };
            HttpResponseMessage r = client.SendAsync(solicitud).Result;
            Assert.False(r.IsSuccessStatusCode);
            return r.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Changes the item passed in: a code is generated only when it is missing or empty, and
        /// company and branch are always overwritten with 1. Callers therefore see the generated
        /// code in their own object afterwards.
        /// </summary>
        private int Guardar(string ruta, JObject item)
        {
            if (string.IsNullOrEmpty((string)item["code"]))
                item["code"] = Codigo();
            item["idCompany"] = 1;
            item["idBranch"] = 1;
            return (int)Pedir(HttpMethod.Post, ruta + "/update", item)["identity"];
        }

        /// <summary>
        /// Viaje completo de cada catálogo y jerarquía: crear, guardar, leer, buscar, desactivar y borrar.
        /// </summary>
        [Theory]
        [InlineData("api/kernel/security/modulos", "{nombre:'Módulo',descripcion:'d',idModuloCategoria:1}")]
        [InlineData("api/kernel/security/procesos", "{nombre:'Proceso',idModulo:-1,idTipoProceso:1,url:'/p'}")]
        [InlineData("api/kernel/security/roles", "{nombre:'Rol',url:'/r'}")]
        [InlineData("api/kernel/general/codigos-postales", "{codigoPostal:'01000',referencia:'Centro',idEstado:0}")]
        [InlineData("api/kernel/general/asentamientos-humanos", "{nombre:'Centro',codigoPostal:'01000'}")]
        [InlineData("api/kernel/general/calendarios", "{nombre:'Calendario'}")]
        [InlineData("api/kernel/general/formatos", "{nombre:'Formato',idFormatoTipo:0}")]
        [InlineData("api/kernel/general/tipos-formato", "{nombre:'Tipo de formato'}")]
        [InlineData("api/kernel/notification/mensajes-origenes", "{nombre:'Avisos',categoria:'General'}")]
        [InlineData("api/notification/broadcasts", "{nombre:'Difusión',descripcion:'d',class:'Clase'}")]
        [InlineData("api/business/document-type", "{nombre:'Tipo de documento'}")]
        public void Catalogo_ViajeCompleto(string ruta, string datos)
        {
            // Each case starts from the create template and overlays the fields of its data
            // string; JObject.Parse accepts the single quotes and unquoted names, and same-named
            // template properties are replaced.
            JObject item = (JObject)Pedir(HttpMethod.Get, ruta + "/create");
            foreach (var p in JObject.Parse(datos).Properties())
                item[p.Name] = p.Value;
            // An idModulo of -1 is a marker that is replaced with a module saved just for this
            // item. Rows without idModulo read as null and skip this.
            if ((int?)item["idModulo"] == -1)
                item["idModulo"] = Guardar("api/kernel/security/modulos", new JObject { ["nombre"] = "Módulo" });
            string codigo = Codigo();
            // The code is set before Guardar so Guardar keeps it, and the searches below look for
            // it.
            item["code"] = codigo;
            int id = Guardar(ruta, item);

            JToken leido = Pedir(HttpMethod.Get, ruta + "/get-detail-id?itemID=" + id);
            Assert.Equal(codigo, (string)leido["code"]);
            // The keyword search must include the item, and the condition search on Codigo must
            // return exactly this one row.
            Assert.Contains(Pedir(HttpMethod.Get, ruta + "/search-keyword?idBranch=1&keyword=" + codigo), f => (int)f["id"] == id);
            var condicion = new JObject { ["field"] = "Codigo", ["operator"] = "=", ["value"] = codigo, ["valueType"] = "string" };
            JToken busqueda = Pedir(HttpMethod.Post, ruta + "/search?idBranch=1", new JObject { ["conditions"] = new JArray(condicion) });
            Assert.Equal(id, (int)busqueda["rows"].Single()["id"]);
            // After deactivation the detail must show active false; delete runs last and only its
            // success status is checked.
            Pedir(HttpMethod.Post, ruta + "/change-status?itemID=" + id + "&active=false");
            Assert.False((bool)Pedir(HttpMethod.Get, ruta + "/get-detail-id?itemID=" + id)["active"]);
            Pedir(HttpMethod.Delete, ruta + "/delete?itemID=" + id);
        }

        /// <summary>La búsqueda de asentamientos por código postal lo devuelve como texto, con su cero inicial.</summary>
        [Fact]
        public void Asentamiento_SeBuscaPorCodigoPostalConSuCeroInicial()
        {
            const string ruta = "api/kernel/general/asentamientos-humanos";
            JObject item = (JObject)Pedir(HttpMethod.Get, ruta + "/create");
            item["nombre"] = "Centro"; item["codigoPostal"] = "01000";
            int id = Guardar(ruta, item);

            // The keyword is the code Guardar wrote into item. The postal code must come back as
            // the string "01000"; read as a number, it would lose the leading zero.
            JToken fila = Pedir(HttpMethod.Get, ruta + "/search-asentamiento?idBrach=1&keyword=" + item["code"] + "&codigoPostal=01000").Single();
            Assert.Equal(id, (int)fila["id"]);
            Assert.Equal("01000", (string)fila["codigoPostal"]);
        }

        /// <summary>
        /// Una empresa guardada con nombre largo distinto del corto lo conserva: se guarda y se lee de su propia columna.
        /// </summary>
        [Fact]
        public void Empresa_ConservaSuNombreLargo()
        {
            // Short and long names are set to different values, so the read-back shows whether
            // each one keeps its own value.
            JObject empresa = (JObject)Pedir(HttpMethod.Get, "api/kernel/security/empresas/create");
            empresa["nombre"] = "Corto";
            empresa["nombreLargo"] = "Empresa de Nombre Largo SA de CV";
            int id = Guardar("api/kernel/security/empresas", empresa);

            JToken leida = Pedir(HttpMethod.Get, "api/kernel/security/empresas/get-detail-id?itemID=" + id);
            Assert.Equal("Corto", (string)leida["nombre"]);
            Assert.Equal("Empresa de Nombre Largo SA de CV", (string)leida["nombreLargo"]);
        }

        [Fact]
        public void Procesos_CodigoRepetidoYModuloRequerido()
        {
            // A second process with a code already used is rejected with the duplicate message.
            // With a fresh code and idModulo 0, it is then rejected for the missing module. The
            // request is built by hand with company and branch because Error does not go through
            // Guardar.
            int modulo = Guardar("api/kernel/security/modulos", new JObject { ["nombre"] = "Módulo" });
            string codigo = Codigo();
            Guardar("api/kernel/security/procesos", new JObject { ["code"] = codigo, ["nombre"] = "P", ["idModulo"] = modulo, ["idTipoProceso"] = 1 });
            var repetido = new JObject { ["code"] = codigo, ["nombre"] = "P", ["idModulo"] = modulo, ["idTipoProceso"] = 1, ["idCompany"] = 1, ["idBranch"] = 1 };
            Assert.Contains("Ya existe un elemento con el mismo código", Error(HttpMethod.Post, "api/kernel/security/procesos/update", repetido));
            repetido["code"] = Codigo();
            repetido["idModulo"] = 0;
            Assert.Contains("Debe indicar el módulo al que pertenece el proceso", Error(HttpMethod.Post, "api/kernel/security/procesos/update", repetido));
        }

        /// <summary>
        /// Jerarquía de módulos: nivel y ruta con nombres al guardar y al mover un nodo a otro padre.
        /// </summary>
        [Fact]
        public void Modulos_JerarquiaSeRecalculaAlMover()
        {
            const string Modulos = "api/kernel/security/modulos";
            // The root name is made unique so the recalculated named path can be matched exactly;
            // "Hijo" first sits under "Otro", giving the path "Otro / Hijo".
            string raiz = "Raíz " + Codigo();
            int padre = Guardar(Modulos, new JObject { ["nombre"] = raiz });
            int otro = Guardar(Modulos, new JObject { ["nombre"] = "Otro" });
            int hijo = Guardar(Modulos, new JObject { ["nombre"] = "Hijo", ["idPadre"] = otro });
            Assert.Equal("Otro / Hijo", (string)Pedir(HttpMethod.Get, Modulos + "/get-detail-id?itemID=" + hijo)["namedPath"]);

            // Moves "Otro" under the root with order 1. The hierarchy loaded from parent 0 must
            // then show it as the root's only child at level 2, with Hijo's path now prefixed by
            // the root name, and the root no longer a leaf.
            Pedir(HttpMethod.Put, Modulos + "/move-node?idNode=" + otro + "&idTargetParent=" + padre + "&order=1");
            JToken nietos = Pedir(HttpMethod.Get, Modulos + "/load-hierarchy?idCompany=1&idParent=0").Single(n => (int)n["identity"] == padre)["children"];
            JToken movido = nietos.Single();
            Assert.Equal(2, (int)movido["nivel"]);
            Assert.Equal(raiz + " / Otro / Hijo", (string)movido["children"].Single()["namedPath"]);
            Assert.False((bool)Pedir(HttpMethod.Get, Modulos + "/get-detail-id?itemID=" + padre)["isLeaf"]);
        }

        /// <summary>
        /// Un proceso con sus políticas: el usuario lo ve en su menú de la sucursal sólo con las políticas concedidas,
        /// directamente o por un grupo del que es miembro.
        /// </summary>
        [Fact]
        public void Accesos_MenuDelUsuarioConProcesosYPoliticas()
        {
            // The user comes from the create template with a nested person. Guardar sets company
            // and branch only on the outer object, so the person's company is set here by hand.
            JObject nuevo = (JObject)Pedir(HttpMethod.Get, "api/kernel/security/usuarios/create");
            nuevo["password"] = "secreta";
            nuevo["persona"]["code"] = Codigo();
            nuevo["persona"]["nombre"] = "Usuario de prueba";
            nuevo["persona"]["idCompany"] = 1;
            int usuario = Guardar("api/kernel/security/usuarios", nuevo);
            int modulo = Guardar("api/kernel/security/modulos", new JObject { ["nombre"] = "Ventas" });
            // A process with two added policies; their ids are read back from the detail because
            // the grants below refer to them.
            int proceso = Guardar("api/kernel/security/procesos", new JObject
            {
                ["nombre"] = "Pedidos", ["idModulo"] = modulo, ["idTipoProceso"] = 2,
                ["politicas"] = new JArray(new JObject { ["State"] = "ADDED", ["Nombre"] = "Autorizar" }, new JObject { ["State"] = "ADDED", ["Nombre"] = "Descuento" }),
                ["subProcesos"] = new JArray()
            });
            JArray politicas = (JArray)Pedir(HttpMethod.Get, "api/kernel/security/procesos/get-detail-id?itemID=" + proceso)["politicas"];
            int autorizar = (int)politicas.Single(p => (string)p["nombre"] == "Autorizar")["id"];
            int descuento = (int)politicas.Single(p => (string)p["nombre"] == "Descuento")["id"];
            string menu = "api/kernel/security/modulos/menu-modules?idCompany=1&idBranch=1&idUsuario=" + usuario;
            // Before any grant, the new user's menu for branch 1 must not contain the module.
            Assert.DoesNotContain(Pedir(HttpMethod.Get, menu), m => (int)m["id"] == modulo);

            // Selects the process for the user at branch 1 with only Autorizar; the menu then
            // shows the module with exactly one process and exactly that policy.
            Pedir(HttpMethod.Post, "api/kernel/security/usuarios/save-procesos?idUsuario=" + usuario + "&idSucursal=1", JArray.Parse(
                "[{ID:" + proceso + ",State:'MODIFIED',Selected:true,Politicas:[{ID:" + autorizar + ",State:'MODIFIED',Selected:true}]}]"));
            JToken enMenu = Pedir(HttpMethod.Get, menu).Single(m => (int)m["id"] == modulo)["procesos"].Single();
            Assert.Equal(new[] { "Autorizar" }, enMenu["politicas"].Select(p => (string)p["nombre"]).ToArray());

            // A group holding the user grants Descuento on the same process, sent as UNCHANGED
            // with only the policy modified. The menu then shows both policies, sorted because the
            // order is not fixed.
            int grupo = Guardar("api/kernel/security/grupos", new JObject { ["nombre"] = "Grupo" });
            Pedir(HttpMethod.Post, "api/kernel/security/grupos/add-members?idGrupo=" + grupo, JArray.Parse("[{ID:" + usuario + "}]"));
            Pedir(HttpMethod.Post, "api/kernel/security/grupos/save-procesos?idGrupo=" + grupo, JArray.Parse(
                "[{ID:" + proceso + ",State:'UNCHANGED',Politicas:[{ID:" + descuento + ",State:'MODIFIED',Selected:true}]}]"));
            enMenu = Pedir(HttpMethod.Get, menu).Single(m => (int)m["id"] == modulo)["procesos"].Single();
            Assert.Equal(new[] { "Autorizar", "Descuento" }, enMenu["politicas"].Select(p => (string)p["nombre"]).OrderBy(n => n).ToArray());
        }

        /// <summary>
        /// Días del calendario: sábados laborables, domingos no; un festivo pasa su día hábil al siguiente hábil y al
        /// quitarlo vuelve a ser hábil.
        /// </summary>
        [Fact]
        public void Calendario_FestivosYDiasHabiles()
        {
            const string Calendarios = "api/kernel/general/calendarios/";
            int id = Guardar("api/kernel/general/calendarios", new JObject { ["nombre"] = "Calendario" });
            // The range spans twelve days with Saturdays working and one Sunday off, leaving 11
            // working days. Marking the holiday non-working makes 10, and removing it restores 11.
            Pedir(HttpMethod.Post, Calendarios + "create-calendar?idCalendario=" + id + "&fechaIni=2027-12-20&fechaFin=2027-12-31&sabadoLaborable=true&domingoLaborable=false");
            Pedir(HttpMethod.Post, Calendarios + "add-dias-festivos?IdCalendario=" + id, JArray.Parse("[{Fecha:'2027-12-24T00:00:00',Notas:'Nochebuena',Habil:false}]"));

            // Re-requests every date of the calendar on each call and picks one by yyyy-MM-dd;
            // Single fails if that day is missing.
            Func<string, JToken> dia = f => Pedir(HttpMethod.Get, Calendarios + "get-fechas?idCalendario=" + id).Single(d => ((DateTime)d["fecha"]).ToString("yyyy-MM-dd") == f);
            // The holiday, a Friday, moves its working day to the following working Saturday; the
            // Sunday moves to the Monday after.
            Assert.Equal(new DateTime(2027, 12, 25), (DateTime)dia("2027-12-24")["fechaHabil"]);
            Assert.Equal(new DateTime(2027, 12, 27), (DateTime)dia("2027-12-26")["fechaHabil"]);
            Assert.Equal("Nochebuena", (string)Pedir(HttpMethod.Get, Calendarios + "get-dias-festivos?idCalendario=" + id).Single()["notas"]);
            Assert.Equal(10, Pedir(HttpMethod.Get, Calendarios + "get-dias-habiles?idCalendario=" + id).Count());

            Pedir(HttpMethod.Delete, Calendarios + "remove-dia-festivo?idCalendario=" + id + "&fecha=2027-12-24");
            Assert.True((bool)dia("2027-12-24")["habil"]);
            Assert.Equal(11, Pedir(HttpMethod.Get, Calendarios + "get-dias-habiles?idCalendario=" + id).Count());
        }

        /// <summary>
        /// Un informe se pide al servidor de Reporting Services de la configuración (System/Reports:ReportServerUrl) con sus
        /// parámetros, cada uno con todos sus valores, y vuelve en base64 con la extensión de su formato.
        /// </summary>
        [Fact]
        public void Informe_SePideAlServidorDeReportesConSusParametros()
        {
            // One parameter is sent with two values. The decoded UTF-8 content must contain the
            // report path and the parameter name, a tab, and its values joined by comma and space,
            // and the extension must be lowercase "csv".
            JToken informe = Pedir(HttpMethod.Post, "api/kernel/reports/load-reporte", new JObject
            {
                ["path"] = "/RH/CedulaFiniquito", ["format"] = "CSV",
                ["parametros"] = new JArray(new JObject { ["name"] = "IdEmpleado", ["values"] = new JArray("4", "5") })
            });
            Assert.Equal("csv", (string)informe["fileExtension"]);
            string contenido = Encoding.UTF8.GetString(Convert.FromBase64String((string)informe["content"]));
            Assert.Contains("/RH/CedulaFiniquito", contenido);
            Assert.Contains("IdEmpleado\t4, 5", contenido);
        }

        /// <summary>
        /// Una clase emite una acción (Broadcast.HandleAction): queda un evento en espera para la acción registrada, y
        /// al propagarlo llega a sus receptores y queda completado.
        /// </summary>
        [Fact]
        public void Difusion_EventoSeRegistraYSePropaga()
        {
            // The assembly id is looked up by code; the emitter broadcast is registered with the
            // Broadcast class's full name, and the receiver with JobBroadcast.
            int ensamblado = (int)Pedir(HttpMethod.Get, "api/kernel/custom/ensamblados/get-detail-code?idBranch=0&code=MIRATIX_KERNEL")["identity"];
            string emisor = typeof(Miratix.Kernel.Notification.Broadcast).FullName;
            int difusion = Guardar("api/notification/broadcasts", new JObject { ["nombre"] = "Emisor", ["idEnsamblado"] = ensamblado, ["class"] = emisor });
            int receptor = Guardar("api/notification/broadcasts", new JObject { ["nombre"] = "Receptor", ["idEnsamblado"] = ensamblado, ["class"] = "Miratix.Kernel.Notification.JobBroadcast" });
            string referencia = Codigo(), accion = Codigo();
            using (var cn = new SqlConnection(Environment.GetEnvironmentVariable("DataSources__0__ConnectionString")))
            {
                cn.Open();
                // One batch inserts the action tag for the emitter, then links the receiver by
                // selecting that action's id by broadcast and tag; the second insert depends on
                // the first having run.
                var cmd = new SqlCommand("INSERT INTO dbo.BroadcastsActions (IdBroadcast, Tag) VALUES (@IdBroadcast, @Tag); " +
                    "INSERT INTO dbo.BroadcastsReceivers (IdBroadcastAction, IdBroadcast) SELECT IdBroadcastAction, @IdReceptor FROM dbo.BroadcastsActions WHERE IdBroadcast = @IdBroadcast AND Tag = @Tag", cn);
                cmd.Parameters.AddWithValue("@IdBroadcast", difusion);
                cmd.Parameters.AddWithValue("@IdReceptor", receptor);
                cmd.Parameters.AddWithValue("@Tag", accion);
                cmd.ExecuteNonQuery();
            }
            // Called in process with the emitter type, the random action tag and the reference,
            // which the events query below filters on.
            Miratix.Kernel.Notification.Broadcast.HandleAction(typeof(Miratix.Kernel.Notification.Broadcast), accion, referencia);

            // Reads the events for the reference and calls propage-event for each one not yet
            // completed. It records the state it read, which is the state before propagation, so
            // calls must run in order. The first call is expected to return a single false and the
            // second a single true.
            Func<bool[]> completados = () =>
            {
                using (var cn = new SqlConnection(Environment.GetEnvironmentVariable("DataSources__0__ConnectionString")))
                using (var cmd = new SqlCommand("SELECT IdBroadcastEvent, Completed FROM dbo.BroadcastsEvents WHERE Reference = @Reference", cn))
                {
                    cmd.Parameters.AddWithValue("@Reference", referencia);
                    cn.Open();
                    var estado = new System.Collections.Generic.List<bool>();
                    using (var dr = cmd.ExecuteReader())
                        while (dr.Read())
                        {
                            if (!dr.GetBoolean(1))
                                Pedir(HttpMethod.Get, "api/notification/broadcasts/propage-event?identity=" + dr.GetInt32(0));
                            estado.Add(dr.GetBoolean(1));
                        }
                    return estado.ToArray();
                }
            };
            Assert.Equal(new[] { false }, completados());
            Assert.Equal(new[] { true }, completados());
        }

        /// <summary>
        /// Un mensaje enviado a un origen de notificaciones vuelve guardado, con su ID y sus datos.
        /// </summary>
        [Fact]
        public void Mensaje_SeEnviaYVuelveGuardado()
        {
            string origen = Codigo();
            // The origin gets a unique code, which send uses as sourceTag and the answer must echo
            // as the origin's code.
            Guardar("api/kernel/notification/mensajes-origenes", new JObject { ["code"] = origen, ["nombre"] = "Avisos", ["categoria"] = "General" });
            JToken enviado = Pedir(HttpMethod.Post, "api/kernel/notification/messages/send?sourceTag=" + origen + "&idUsuarioDestino=2", new JObject
            {
                ["tipo"] = "I", ["idUsuarioRemitente"] = 2, ["remitente"] = "Pruebas", ["referenciaRemitente"] = "R-1", ["asunto"] = "Asunto " + origen,
                ["mensaje"] = "Texto del mensaje", ["idReferencia"] = 7, ["linkReferencia"] = "Compras[ID=7]"
            });
            Assert.NotNull(enviado);
            Assert.True((int)enviado["id"] > 0);
            Assert.Equal("Asunto " + origen, (string)enviado["asunto"]);
            Assert.Equal("Texto del mensaje", (string)enviado["mensaje"]);
            Assert.Equal(origen, (string)enviado["origen"]["code"]);
            // The id returned by send must appear among user 2's new messages.
            Assert.Contains(Pedir(HttpMethod.Get, "api/kernel/notification/messages/new?idUsuario=2"), m => (int)m["id"] == (int)enviado["id"]);
        }

        /// <summary>
        /// Los ensamblados registrados (dbo.Ensamblados) se listan con su nombre y el de su ensamblado.
        /// </summary>
        [Fact]
        public void Reflexion_CargaLosEnsamblados()
        {
            JToken kernel = Pedir(HttpMethod.Get, "api/kernel/custom/ensamblados/get-detail-code?idBranch=0&code=MIRATIX_KERNEL");
            JToken ensamblados = Pedir(HttpMethod.Get, "api/kernel/reflection/entidad/load-assemblies");
            Assert.NotNull(ensamblados);
            // The list must hold an entry whose name is the kernel registry's assemblyName and
            // whose userName is its nombre.
            Assert.Contains(ensamblados, e => (string)e["name"] == (string)kernel["assemblyName"] && (string)e["userName"] == (string)kernel["nombre"]);
        }

        /// <summary>
        /// Las entidades que pueden tener grupos de clasificación son las registradas en dbo.CatalogosCustom, cada una con su Id.
        /// </summary>
        [Fact]
        public void ClasificacionesGrupos_EntidadesConSuId()
        {
            JToken entidades = Pedir(HttpMethod.Get, "api/kernel/general/clasificaciones-grupos/load-entidades");
            // Documents.Tipos must be among the entities, and no entity may have a null or empty
            // id.
            Assert.Contains(entidades, e => (string)e["id"] == "Documents.Tipos");
            Assert.All(entidades, e => Assert.False(string.IsNullOrEmpty((string)e["id"])));
        }
    }
}
