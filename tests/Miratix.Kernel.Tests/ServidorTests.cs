/*
 * A single fixture initializes the static Server with a name and a data folder inside a unique
 * temp directory, and deletes that directory afterwards. The "Servidor" collection shares this
 * fixture and disables parallel runs, so tests touching the static Server, Cache, EventLog and
 * DataServices do not overlap. The tests check the daily XML log file, cache expiry and prefix
 * removal, and which data source is the default.
 */
using System;
using System.IO;
using System.Threading;
using Miratix.Data;
using Miratix.Kernel.Tracing;
using Xunit;

namespace Miratix.Kernel.Tests
{
    /// <summary>
    /// Arranca el servidor una vez, sin origen de datos (no hay inicio de sesión del usuario de sistema),
    /// con la carpeta de datos en un directorio temporal.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so every run gets its own root
        /// folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "miratix-kernel-tests-" + Guid.NewGuid().ToString("N"));

        public string DataFolder { get { return Path.Combine(root, "datos"); } }

        public ServidorFixture()
        {
            Directory.CreateDirectory(root);
            var config = new ServerConfiguration();
            config.ServerName = "Pruebas";
            config.ApplicationDataFolder = DataFolder;
            // No data source is configured before Initialize. The log test expects Initialize to
            // have written an Information entry with the message "Probando configuración
            // predeterminada.".
            Server.Initialize(config);
        }

        public void Dispose()
        {
            // The recursive delete removes the log files and anything else the server wrote under
            // the root.
            Directory.Delete(root, true);
        }
    }

    /// <summary>
    /// With ICollectionFixture every class in the collection receives the same ServidorFixture
    /// instance, so Initialize runs once.
    /// </summary>
    [CollectionDefinition("Servidor", DisableParallelization = true)]
    public class ServidorCollection : ICollectionFixture<ServidorFixture> { }

    [Collection("Servidor")]
    public class ServidorTests
    {
        private readonly ServidorFixture fixture;

        public ServidorTests(ServidorFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Initialize_EscribeElLogDelDiaEnArchivo()
        {
            EventLog.WriteEntry("Segunda entrada", EventLogType.Warning, "PC01", "Pruebas", EventLogRepository.File);

            // El mismo nombre que arma Tracing.EventLog (un archivo XML por día bajo la carpeta de datos).
            string file = Path.Combine(fixture.DataFolder, "Log", "Log" + DateTime.Today.ToString("ddMMyyyy") + ".xml");
            var log = new EventLogDS();
            log.ReadXml(file);

            // Exactly two rows are expected: the entry written during Initialize, then this
            // warning.
            Assert.Equal(2, log.Log.Rows.Count);
            var first = (EventLogDS.LogRow)log.Log.Rows[0];
            Assert.Equal("Probando configuración predeterminada.", first.Message);
            Assert.Equal((int)EventLogType.Information, first.Type);
            Assert.Equal("Pruebas", first.Source);
            var second = (EventLogDS.LogRow)log.Log.Rows[1];
            Assert.Equal("Segunda entrada", second.Message);
            Assert.Equal("PC01", second.Workstation);
            Assert.Equal(DateTime.Today, second.Date);
        }

        [Fact]
        public void Cache_ExpiraYSeBorraPorPrefijo()
        {
            Cache cache = Server.Cache;
            // The one-day lifetimes ensure that only the 50 ms entry can expire during the 100 ms
            // sleep below.
            cache.Add("dbo_Clientes_5", "cinco", TimeSpan.FromDays(1));
            cache.Add("dbo_Clientes_6", "seis", TimeSpan.FromDays(1));
            cache.Add("dbo_Proveedores_1", "uno", TimeSpan.FromDays(1));
            cache.Add("efimero", "x", TimeSpan.FromMilliseconds(50));
            // Una clave existente conserva su valor.
            cache.Add("dbo_Clientes_5", "otro", TimeSpan.FromDays(1));
            Assert.Equal("cinco", cache["dbo_Clientes_5"]);

            Thread.Sleep(100);
            Assert.False(cache.Contains("efimero"));

            // Remove with a prefix drops every key that starts with it, while dbo_Proveedores_1
            // survives.
            cache.Remove("dbo_Clientes_");
            Assert.False(cache.Contains("dbo_Clientes_5"));
            Assert.False(cache.Contains("dbo_Clientes_6"));
            Assert.Equal("uno", cache["dbo_Proveedores_1"]);
        }

        [Fact]
        public void DataServices_ElPrimerOrigenEsElPredeterminado()
        {
            // The first data source added becomes the default used by the overloads that take no
            // name.
            DataServices.AddDataSource("Miratix", "Server=127.0.0.1;Database=Miratix;Encrypt=false", "Sql");
            DataServices.AddDataSource("Analitico", "Server=127.0.0.1;Database=Analitico;Encrypt=false", "Sql");

            Assert.True(DataServices.Configured);
            Assert.Equal("Server=127.0.0.1;Database=Miratix;Encrypt=false", DataServices.ConnectionString());
            Assert.Equal(DataProvider.Sql, DataServices.Provider());
            // 15 is the page size reported for the default source; it is not set anywhere in this
            // test.
            Assert.Equal(15, DataServices.PageSize());
            Assert.Equal("Server=127.0.0.1;Database=Analitico;Encrypt=false", DataServices.ConnectionString("Analitico"));
        }
    }
}
