using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Miratix.Web.Tests
{
    /// <summary>
    /// Arranque de Miratix.Web en proceso (WebApplicationFactory) contra el sustituto de SQL Server, una vez por
    /// ensamblado de pruebas. Los demás proyectos de pruebas compilan este mismo archivo (Compile Include con Link).
    /// - Base: el sustituto en 127.0.0.1, puerto MIRATIX_SQL_PORT o 1433 (.ci/run lo levanta con stubs/SqlServer/start);
    ///   si no responde, lo levanta este fixture con ese mismo script.
    /// - Carpeta de datos del servidor en un directorio temporal propio; el servidor de archivos, en uno por puerto del
    ///   sustituto que, como la base, sigue después de cada proyecto: los comprobantes que timbra un proyecto de pruebas guardan ahí su XML, y los
    ///   trabajos de los comprobantes del día que corre otro proyecto (o la misma prueba otra vez) lo leen.
    /// - Program.cs lee la configuración antes de construir el host, por eso va en variables de entorno.
    /// </summary>
    public class MiratixHost : IDisposable
    {
        public WebApplicationFactory<Miratix.Web.Program> Factory { get; }
        public string Carpeta { get; }

        public MiratixHost()
        {
            string puerto = Environment.GetEnvironmentVariable("MIRATIX_SQL_PORT") ?? "1433";
            AsegurarSustituto(int.Parse(puerto));

            Carpeta = Path.Combine(Path.GetTempPath(), "miratix-web-tests-" + Guid.NewGuid().ToString("N"));
            // El origen predeterminado y los orígenes con nombre de appsettings.json (Dorrivan*, LorlerelEsp): la misma base.
            for (int i = 0; i <= 4; i++)
                Environment.SetEnvironmentVariable("DataSources__" + i + "__ConnectionString", ConnectionString());
            Environment.SetEnvironmentVariable("Server__ApplicationDataFolder", Path.Combine(Carpeta, "datos"));
            Environment.SetEnvironmentVariable("Server__FileServerPath", Path.Combine(Path.GetTempPath(), "miratix-file-server-" + puerto));

            Factory = new WebApplicationFactory<Miratix.Web.Program>();
            Factory.CreateClient().Dispose();
        }

        /// <summary>
        /// Cadena del origen predeterminado "Miratix": el sustituto en 127.0.0.1, puerto MIRATIX_SQL_PORT o 1433.
        /// </summary>
        public static string ConnectionString()
        {
            string puerto = Environment.GetEnvironmentVariable("MIRATIX_SQL_PORT") ?? "1433";
            return "Data Source=127.0.0.1," + puerto + ";Initial Catalog=miratix;User ID=sa;Password=Miratix.2024;Encrypt=false";
        }

        /// <summary>
        /// Inicia sesión por HTTP y devuelve un cliente que manda la sesión en la cabecera Miratix-sessionID.
        /// </summary>
        public HttpClient Entrar(string usuario = "admin", string password = "admin")
        {
            HttpClient client = Factory.CreateClient();
            HttpResponseMessage r = client.GetAsync("api/kernel/security/usuarios/login?userName=" + Uri.EscapeDataString(usuario) +
                "&password=" + Uri.EscapeDataString(password) + "&workstation=PRUEBAS").Result;
            string cuerpo = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode && cuerpo != string.Empty, "No se pudo iniciar sesión como " + usuario + ": " + cuerpo);
            client.DefaultRequestHeaders.Add("Miratix-sessionID", (string)JObject.Parse(cuerpo)["sessionID"]);
            return client;
        }

        private static void AsegurarSustituto(int puerto)
        {
            if (Responde(puerto))
                return;
            string raiz = RaizDelRepositorio();
            var psi = new ProcessStartInfo("bash", "stubs/SqlServer/start " + puerto) { WorkingDirectory = raiz };
            using (Process p = Process.Start(psi))
            {
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException("stubs/SqlServer/start terminó con " + p.ExitCode);
            }
        }

        private static bool Responde(int puerto)
        {
            try
            {
                using (var tcp = new TcpClient())
                {
                    tcp.Connect("127.0.0.1", puerto);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// La carpeta de Miratix.Web la anota Microsoft.AspNetCore.Mvc.Testing en MvcTestingAppManifest.json; su padre es la raíz.
        /// </summary>
        private static string RaizDelRepositorio()
        {
            JObject manifiesto = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "MvcTestingAppManifest.json")));
            foreach (var par in manifiesto.Properties())
                if (par.Name.StartsWith("Miratix.Web,"))
                    return Path.GetFullPath(Path.Combine((string)par.Value, ".."));
            throw new InvalidOperationException("Miratix.Web no está en MvcTestingAppManifest.json");
        }

        public void Dispose()
        {
            Factory.Dispose();
            if (Directory.Exists(Carpeta))
                Directory.Delete(Carpeta, true);
        }
    }

    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<MiratixHost> { }
}
