/*
 * Checks that a configuration-change notice for an application reaches every token linked to it.
 * The test saves a device carrying that application and a Firebase token, then reads the
 * notification service URL from a database parameter. It inserts a classification group named
 * after the application, with one classification linked to the device and one carrying its own
 * token. It starts the local stub if nothing is listening on that port and calls
 * EnviaNotificacion. Finally it reads back the messages the stub recorded, keeps those whose title
 * is the upper-case application name, and compares their destinations in ordinal order.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using Miratix.Business.Mantenimiento.Catalogos.Facades;
using Miratix.Data;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.RH.Tests
{
    /// <summary>
    /// Aviso de cambio de configuración a los dispositivos de una aplicación (DispositivosConfiguracionService.EnviaNotificacion)
    /// contra el sustituto del servicio de notificaciones (stubs/Push) en la dirección del parámetro
    /// Configuracion/Matenimiento:UrlNotificaciones; si no responde, la prueba lo levanta con stubs/Push/start.
    /// </summary>
    [Collection("Host")]
    public class MantenimientoNotificacionesTests
    {
        private readonly MantenimientoBase m;

        public MantenimientoNotificacionesTests(MiratixHost host)
        {
            m = new MantenimientoBase(host);
        }

        [Fact]
        public void ElAvisoLlegaAlTokenDeCadaClasificacionDeLaAplicacion()
        {
            // The application name is new on each run, and its upper-case form is what identifies
            // this run's messages in the stub.
            string aplicacion = "app" + MantenimientoBase.Codigo().ToLower();
            JObject dispositivo = m.Guardar("api/maintenance/dispositivos/", new JObject
            {
                ["equipo"] = MantenimientoBase.Equipo(m.Grupo("Celular"), "CEL-1", 4), ["imei"] = "356938035643809",
                ["aplicaciones"] = new JArray(new JObject
                {
                    ["nombre"] = aplicacion, ["package"] = "mx.miratix." + aplicacion, ["version"] = "1.0", ["firebaseToken"] = "tok-cel-1", ["State"] = "ADDED"
                })
            });
            Uri servicio;
            IDbConnection conexion = DataServices.OpenConnection();
            try
            {
                // The parameter's URL supplies only the port; the stub is always probed and read
                // at 127.0.0.1.
                servicio = new Uri(new SentenceSQL("SELECT dbo.fxParamGetValue('Configuracion/Matenimiento', 'UrlNotificaciones')", conexion, null).GetScalar().ToString());
                // The group's Codigo and Nombre are both the application name, and the group
                // applies to the Maintenance.Dispositivos entity.
                var grupo = new SentenceSQL("INSERT INTO dbo.ClasificacionesGrupos (Codigo, Nombre, Entidad) VALUES (@App, @App, 'Maintenance.Dispositivos') " +
                    "RETURNING IdClasificacionGrupo", conexion, null);
                grupo.Parameters.Add("@App", DbType.String).Value = aplicacion;
                // Ruta 7 has an empty Referencia and points at the device through IdReferencia;
                // Ruta 8 has IdReferencia 0 and carries its own token in Referencia.
                var clasificaciones = new SentenceSQL("INSERT INTO dbo.Clasificaciones (IdClasificacionGrupo, Nombre, Referencia, IdReferencia) " +
                    "VALUES (@Grupo, 'Ruta 7', '', @Dispositivo), (@Grupo, 'Ruta 8', 'tok-directo', 0)", conexion, null);
                // GetScalar runs the group insert here, because its id is needed before the
                // classifications can be inserted.
                clasificaciones.Parameters.Add("@Grupo", DbType.Int32).Value = Convert.ToInt32(grupo.GetScalar());
                clasificaciones.Parameters.Add("@Dispositivo", DbType.Int32).Value = (int)dispositivo["identity"];
                clasificaciones.Execute();
            }
            finally
            {
                // These inserts run without a transaction on a connection that is closed here, so
                // nothing rolls them back.
                DataServices.CloseConnection(conexion);
            }
            AsegurarServicio(servicio.Port);

            // EnviaNotificacion must report success for the application.
            Assert.True(new DispositivosConfiguracionFacade().EnviaNotificacion(aplicacion));

            using (var http = new HttpClient())
            {
                JArray recibidos = JArray.Parse(http.GetStringAsync("http://127.0.0.1:" + servicio.Port + "/mensajes").Result);
                // Only messages titled with this run's upper-case application name count, so
                // messages left by other runs are ignored.
                var nuestros = recibidos.Where(x => (string)x["data"]["title"] == aplicacion.ToUpper()).Select(x => (string)x["destino"]).ToList();
                // The last two destinations join the classification name and a token with a
                // hyphen: the device's token for Ruta 7 and the Referencia for Ruta 8. Ordinal
                // sorting makes the check independent of send order and culture.
                Assert.Equal(new[] { "<FCM_TARGET_TOKEN>", "Ruta 7-tok-cel-1", "Ruta 8-tok-directo" }, nuestros.OrderBy(d => d, StringComparer.Ordinal));
            }
        }

        /// <summary>
        /// A successful TCP connect means the stub is already listening, so the method returns
        /// without starting anything.
        /// </summary>
        private static void AsegurarServicio(int puerto)
        {
            try
            {
                using (var tcp = new TcpClient())
                    tcp.Connect("127.0.0.1", puerto);
                return;
            }
            catch (SocketException)
            {
            }
            string raiz = AppContext.BaseDirectory;
            // Walks up from the test binaries directory until it finds the directory that contains
            // stubs/Push/start.
            while (!File.Exists(Path.Combine(raiz, "stubs", "Push", "start")))
                raiz = Path.GetDirectoryName(raiz.TrimEnd(Path.DirectorySeparatorChar));
            // Runs the script with bash from that directory and passes the port; the exit code
            // must be 0, so the script has to return once the stub is up.
            using (Process p = Process.Start(new ProcessStartInfo("bash", "stubs/Push/start " + puerto) { WorkingDirectory = raiz }))
            {
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }
    }
}
