/*
 * Holds the server's process-wide settings and shared services as static state. Initialize must
 * run first. It copies a ServerConfiguration into the static fields, makes sure the application
 * data folder exists, and creates the configuration source, session pool, task pool and cache,
 * which stay null until then. When the data layer reports it is configured, it also logs in the
 * built-in system user and keeps that session as SystemSession. Errors during startup are written
 * to the file event log and rethrown.
 */
using System;
using System.Data;
using System.IO;
using Miratix.Kernel.Configuration;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;
using Miratix.Kernel.Tracing;

namespace Miratix.Kernel
{
    public sealed class Server
    {
        /// <summary>
        /// Tipo de transacción de los conceptos de nómina de ADAM (RH.TiposPerDed.TipoTransaccion).
        /// </summary>
        public enum NOMINA_ADAM_TIPO_TRANSACCION { PERCEPCION = 1, DEDUCCION = 2, OTRO_PAGO = 3 }

        /// <summary>
        /// The defaults below apply only until Initialize overwrites them.
        /// </summary>
        private static Boolean _LogExceptions = false;

        private static Boolean _TraceEnabled = false;

        private static String _FileServerPath = "";

        private static String _ServerName = "Miratix Server";

        private static String _HostingUrl = "http://localhost/";

        private static String _HostingType = "local";

        private static String _ApplicationFolder = "";

        /// <summary>
        /// Static initializers run in text order, so _ServerName is already "Miratix Server" here
        /// and the default folder becomes LocalApplicationData\Miratix Server.
        /// </summary>
        private static String _ApplicationDataFolder = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _ServerName);

        private static Boolean _AllowMiltipleSessions = true;
        private static Int32 _SessionTimeout = 0;
        private static String _SessionStorage = "memory";

        /// <summary>
        /// These are created in Initialize, and their getters return null before it runs.
        /// </summary>
        private static Cache _Cache;
        private static SessionPool _Sessions;
        private static TaskPool _TaskPool;
        private static Action<String, UsuarioInfo> _ValidateLogin;

        private Server()
        {
        }

        public static Cache Cache
        {
            get { return _Cache; }
        }

        public static Boolean LogExceptions
        {
            get { return _LogExceptions; }
        }

        public static Boolean TraceEnabled
        {
            get { return _TraceEnabled; }
        }

        public static String FileServerPath
        {
            get { return _FileServerPath; }
        }

        public static String ServerName
        {
            get { return _ServerName; }
        }

        public static String HostingUrl
        {
            get { return _HostingUrl; }
        }

        public static String HostingType
        {
            get { return _HostingType; }
        }

        public static String ApplicationFolder
        {
            get { return _ApplicationFolder; }
        }

        public static String ApplicationDataFolder
        {
            get { return _ApplicationDataFolder; }
        }

        public static Boolean AllowMultipleSessions
        {
            get { return _AllowMiltipleSessions; }
        }

        public static Int32 SessionTimeout
        {
            get { return _SessionTimeout; }
        }

        public static String SessionStorage
        {
            get { return _SessionStorage; }
        }

        public static Action<String, UsuarioInfo> ValidateLogin
        {
            get { return _ValidateLogin; }
        }

        public static ConfigurationSource Configuration { get; private set; }

        public static SessionPool Sessions
        {
            get { return _Sessions; }
        }

        /// <summary>
        /// Set by CreateSystemSession, and stays null if the data layer isn't configured when
        /// Initialize runs.
        /// </summary>
        public static SessionInfo SystemSession { get; private set; }

        /// <summary>
        /// Opens and closes a connection only to show that the database is reachable. A failure is
        /// logged to the file event log and rethrown.
        /// </summary>
        private void TestDatabaseConnection()
        {
            IDbConnection cn = null;

            try
            {
                cn = Miratix.Data.DataServices.OpenConnection();
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(ex.ToString(), EventLogType.Error, Environment.MachineName, ServerName, EventLogRepository.File);
                throw ex;
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(cn);
            }
        }

        /// <summary>
        /// Opens its own connection, logs in as the "system" user with an empty session ID, and
        /// throws when no session comes back. Any failure is logged to the file event log and
        /// rethrown, and the connection is closed either way.
        /// </summary>
        static void CreateSystemSession()
        {
            IDbConnection cnn = null;

            try
            {
                //Creando sesion del sistema.
                cnn = Miratix.Data.DataServices.OpenConnection();

                UsuarioService service = new UsuarioService(Guid.Empty, cnn);

                SessionInfo session = service.LogIn("system", "<SYSTEM_USER_PASSWORD>", "", 0);

                if (session == null)
                    throw new Exception("No se encontró el usuario de sistema: [system]");

                SystemSession = session;
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(ex.ToString(), EventLogType.Error, Environment.MachineName, ServerName, EventLogRepository.File);
                throw ex;
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(cnn);
            }
        }

        /// <summary>
        /// The plain fields are copied first, so the folder check and the log entry use the new
        /// values. An empty HostingType falls back to "local" and an empty FileServerPath falls
        /// back to LocalApplicationData. Each call replaces the pools and the cache with new empty
        /// instances, so sessions and cached items from an earlier call can no longer be reached
        /// through Server.
        /// </summary>
        public static void Initialize(ServerConfiguration configuration)
        {
            _ServerName = configuration.ServerName;
            _HostingUrl = configuration.HostingUrl;
            if (configuration.HostingType != String.Empty) _HostingType = configuration.HostingType; else _HostingType = "local";
            _LogExceptions = configuration.LogExceptions;
            _TraceEnabled = configuration.TraceEnabled;
            if (configuration.FileServerPath == String.Empty) _FileServerPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData); else _FileServerPath = configuration.FileServerPath;
            _ApplicationFolder = configuration.ApplicationFolder;
            _ApplicationDataFolder = configuration.ApplicationDataFolder;
            _AllowMiltipleSessions = configuration.AllowMultipleSessions;
            _SessionStorage = configuration.SessionStorage;
            _SessionTimeout = configuration.SessionTimeout;
            _ValidateLogin = configuration.ValidateLogin;

            // The folder is created only when a non-empty path is given and the folder doesn't
            // exist yet.
            if (ApplicationDataFolder != null && ApplicationDataFolder != String.Empty && !Directory.Exists(_ApplicationDataFolder))
                Directory.CreateDirectory(_ApplicationDataFolder);

            Configuration = new DatabaseSource();

            _Sessions = new SessionPool();
            _TaskPool = new TaskPool();
            _Cache = new Cache();

            EventLog.WriteEntry(
                "Probando configuración predeterminada.",
                EventLogType.Information,
                Environment.MachineName,
                configuration.ServerName,
                EventLogRepository.File);

            // The system session needs a working database, so it is created only when the data
            // layer reports it is configured; otherwise SystemSession stays unset.
            if (Data.DataServices.Configured)
                CreateSystemSession();
        }

        /// <summary>
        /// Builds a ServerConfiguration from these seven values. HostingType, the session settings
        /// and ValidateLogin keep that configuration object's own defaults.
        /// </summary>
        public static void Initialize(String serverName, String hostingUrl, String fileServerPath, String applicationFolder, String applicationDataFolder, Boolean logExceptions, Boolean traceEnabled)
        {
            ServerConfiguration config = new ServerConfiguration();
            config.ServerName = serverName;
            config.HostingUrl = hostingUrl;
            config.LogExceptions = logExceptions;
            config.TraceEnabled = traceEnabled;
            config.FileServerPath = fileServerPath;
            config.ApplicationFolder = applicationFolder;
            config.ApplicationDataFolder = applicationDataFolder;

            Initialize(config);
        }

        /// <summary>
        /// For "Miratix" the data folder becomes LocalApplicationData\Miratix. The file server
        /// path is empty, so it falls back to LocalApplicationData.
        /// </summary>
        public static void Initialize(String serverName)
        {
            // Turns off both logging and tracing, and leaves the hosting URL and application
            // folder empty.
            Initialize(serverName, String.Empty, String.Empty, String.Empty, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), serverName), false, false);
        }
    }
}
