// Sustituye a SQL Server: programa de consola que escucha en 127.0.0.1 y habla TDS (lo que usa
// System.Data.SqlClient sin cifrado) ejecutando todo sobre una base PostgreSQL local.
using System;
using System.Net;

namespace SqlServer
{
    internal static class Program
    {
        /// <summary>
        /// Uso: SqlServer [puerto] [--port N] [--database nombre] [--pg "cadena Npgsql"]
        /// Variables de entorno equivalentes: MIRATIX_SQL_PORT, MIRATIX_DB, MIRATIX_PG.
        /// </summary>
        private static int Main(string[] args)
        {
            int port = 1433;
            string database = Environment.GetEnvironmentVariable("MIRATIX_DB");
            string pg = Environment.GetEnvironmentVariable("MIRATIX_PG");
            string envPort = Environment.GetEnvironmentVariable("MIRATIX_SQL_PORT");
            if (!string.IsNullOrEmpty(envPort))
                port = int.Parse(envPort);

            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--database": database = args[++i]; break;
                    case "--pg": pg = args[++i]; break;
                    default: port = int.Parse(args[i]); break;
                }
            }
            if (string.IsNullOrEmpty(database))
                database = "miratix";
            if (string.IsNullOrEmpty(pg))
                pg = "Host=127.0.0.1;Port=5432;Username=miratix;Password=miratix";
            // La base y el search_path (dbo primero, como el esquema por omisión de SQL Server) los
            // pone siempre el sustituto.
            var builder = new Npgsql.NpgsqlConnectionStringBuilder(pg);
            builder.Database = database;
            builder.SearchPath = "dbo,public";
            builder.ApplicationName = "SqlServer-TDS";
            builder.IncludeErrorDetail = true;

            var server = new TdsServer(IPAddress.Loopback, port, builder.ConnectionString);
            server.Run();
            return 0;
        }
    }
}
