using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;

namespace Miratix
{
    namespace Data
    {
        /// <summary>
        /// Static registry of named data sources; the first source added becomes the default used
        /// by every parameterless overload.
        /// </summary>
        public sealed class DataServices
        {
            internal static string DefaultSource
            {
                get; private set;
            }

            internal static Dictionary<string, DataSource> DataSources
            {
                get; private set;
            }

            /// <summary>
            /// False until at least one source is added; GetConnectionProvider uses it before
            /// touching the default source.
            /// </summary>
            public static bool Configured
            {
                get
                {
                    if (DataSources != null)
                        return DataSources.Count > 0;
                    else
                        return false;
                }
            }

            /// <summary>
            /// Runs right after Open so every SQL Server session reads date literals as
            /// day-month-year and treats Monday as the first day of the week.
            /// </summary>
            private static void ConfigureConnection(IDbConnection connection, string sourceName)
            {
                switch (Provider(sourceName))
                {
                    case DataProvider.Sql:
                        // The cast holds because GetConnectionObject makes a SqlConnection for SQL
                        // Server sources.
                        SqlCommand query = new SqlCommand("SET DATEFORMAT dmy", (SqlConnection)connection);
                        query.ExecuteNonQuery();
                        // The command object is reused for the second SET, on the same open
                        // connection.
                        query.CommandText = "SET DATEFIRST 1";
                        query.ExecuteNonQuery();
                        break;

                    // OLE DB connections get no session settings, so their date parsing follows
                    // the server's defaults.
                    case DataProvider.OleDb:
                        break;
                }
            }

            /// <summary>
            /// Returns null for Oracle and Odbc sources; the next step in OpenConnection then fails
            /// on the null object.
            /// </summary>
            internal static IDbConnection GetConnectionObject(string dataSource)
            {
                switch (Provider(dataSource))
                {
                    case DataProvider.Sql: return new SqlConnection();
                    case DataProvider.OleDb: return new OleDbConnection();
                }
                return null;
            }

            internal static IDbCommand GetCommandObject(DataProvider provider)
            {
                if (provider == DataProvider.Sql)
                    return new SqlCommand();
                else if (provider == DataProvider.OleDb)
                    return new OleDbCommand();
                else return null;
            }

            internal static IDbDataParameter GetParameterObject(DataProvider provider)
            {
                if (provider == DataProvider.Sql)
                    return new SqlParameter();
                else if (provider == DataProvider.OleDb)
                    return new OleDbParameter();
                else return null;
            }

            internal static DbDataAdapter GetDataAdapterObject(DataProvider provider)
            {
                if (provider == DataProvider.Sql)
                    return new SqlDataAdapter();
                else if (provider == DataProvider.OleDb)
                    return new OleDbDataAdapter();
                else return null;
            }

            /// <summary>
            /// Adding a name already in the dictionary keeps the earlier entry and ignores the new
            /// one without error.
            /// </summary>
            public static void AddDataSource(DataSource dataSource)
            {
                if (DataSources == null)
                    DataSources = new Dictionary<string, DataSource>();

                // Checked before the add, so only the very first source sets DefaultSource, even
                // if it is later ignored as a duplicate.
                if (DataSources.Count == 0)
                    DefaultSource = dataSource.Name;

                if (!DataSources.ContainsKey(dataSource.Name))
                    DataSources.Add(dataSource.Name, dataSource);
            }

            /// <summary>
            /// The provider text is matched case-sensitively: "sql" throws, only "Sql", "Oracle",
            /// "OleDb" and "Odbc" are accepted.
            /// </summary>
            public static void AddDataSource(string sourceName, string connectionString, string provider = "Sql")
            {
                DataSource source = new DataSource(sourceName);

                switch (provider)
                {
                    case "Sql": source.Provider = DataProvider.Sql; break;
                    case "Oracle": source.Provider = DataProvider.Oracle; break;
                    case "OleDb": source.Provider = DataProvider.OleDb; break;
                    case "Odbc": source.Provider = DataProvider.Odbc; break;
                    default: throw new Exception("Data provider does not supported");
                }

                source.ConnectionString = connectionString;
                // Sources added through this overload always get a page size of 15; the DataSource
                // overload keeps whatever the caller set.
                source.PageSize = 15;

                AddDataSource(source);
            }

            /// <summary>
            /// Regresa el proveedor de datos de la fuente de datos especificada
            /// </summary>
            /// <param name="sourceName"></param>
            /// <returns></returns>
            public static DataProvider Provider(string sourceName)
            {
                // Throws KeyNotFoundException for an unknown name, and NullReferenceException
                // before any source has been added.
                return DataSources[sourceName].Provider;
            }

            /// <summary>
            /// Regresa el proveedor de datos de la fuente de datos por default
            /// </summary>
            /// <returns></returns>
            public static DataProvider Provider()
            {
                return Provider(DefaultSource);
            }

            /// <summary>
            /// Regresa la cadena de conexión de la fuente de datos especificada
            /// </summary>
            /// <param name="sourceName"></param>
            /// <returns></returns>
            public static string ConnectionString(string sourceName)
            {
                return DataSources[sourceName].ConnectionString;
            }

            /// <summary>
            /// Regresa la cadena de conexión de la fuente de datos por default
            /// </summary>
            /// <returns></returns>
            public static string ConnectionString()
            {
                // Returns a message text instead of throwing when nothing is registered, so
                // callers must not take the result as usable.
                if(Configured)
                    return ConnectionString(DefaultSource);
                else
                    return "No configurado";
            }

            /// <summary>
            /// Retorna el código de error para violaciones de llave unica para el proveedor especificado
            /// </summary>
            /// <param name="provider"></param>
            /// <returns></returns>
            public static int UniqueKeyError(DataProvider provider)
            {
                // Error numbers are defined only for SQL Server; every other provider gets 0.
                switch (provider)
                {
                    case DataProvider.Sql:
                        // For example, an insert that duplicates a unique index value on SQL
                        // Server raises error 2601.
                        return 2601;
                }
                return 0;
            }

            /// <summary>
            /// Retorna el código de error para violaciones de llave unica para el proveedor de la fuente de datos por default
            /// </summary>
            /// <returns></returns>
            public static int UniqueKeyError()
            {
                return UniqueKeyError(DataSources[DefaultSource].Provider);
            }

            /// <summary>
            /// Retorna el código de error para violaciones de llaves foraneas para el proveedor especificado
            /// </summary>
            /// <param name="provider"></param>
            /// <returns></returns>
            public static int ForeignKeyError(DataProvider provider)
            {
                switch (provider)
                {
                    case DataProvider.Sql:
                        // For example, deleting a parent row still referenced by a child row
                        // raises error 547 on SQL Server.
                        return 547;
                }
                return 0;
            }

            /// <summary>
            /// Retorna el código de error para violaciones de llaves foraneas para el proveedor de la fuente de datos por default
            /// </summary>
            /// <returns></returns>
            public static int ForeignKeyError()
            {
                return ForeignKeyError(DataSources[DefaultSource].Provider);
            }

            /// <summary>
            /// Retorna el código de error para generar excepciones personalizadas para el proveedor especificado
            /// </summary>
            /// <param name="provider"></param>
            /// <returns></returns>
            public static int CustomError(DataProvider provider)
            {
                switch (provider)
                {
                    case DataProvider.Sql:
                        // SQL Server gives 50000 to RAISERROR calls with a message text, which
                        // HandleException turns into CustomErrorException.
                        return 50000;
                }
                return 0;
            }

            /// <summary>
            /// Retorna el código de error para generar excepciones personalizadas para el proveedor de la fuente de datos por default
            /// </summary>
            /// <returns></returns>
            public static int CustomError()
            {
                return CustomError(DataSources[DefaultSource].Provider);
            }

            /// <summary>
            /// Regresa si el proveedor de datos especificado soporta paginación de datos del lado del servidor
            /// </summary>
            /// <param name="provider"></param>
            /// <returns></returns>
            public static bool SupportServerPaging(DataProvider provider)
            {
                switch (provider)
                {
                    case DataProvider.Sql:
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Regresa si el proveedor de datos de la fuente de datos por default soporta paginación de datos del lado del servidor
            /// </summary>
            /// <returns></returns>
            public static bool SupportServerPaging()
            {
                return SupportServerPaging(DataSources[DefaultSource].Provider);
            }

            /// <summary>
            /// Regresa el tamaño de la página de datos de la fuente de datos especificada
            /// </summary>
            /// <param name="sourceName"></param>
            /// <returns></returns>
            public static int PageSize(string sourceName)
            {
                return DataSources[sourceName].PageSize;
            }

            /// <summary>
            /// Regresa el tamaño de la página de datos de la fuente de datos por default
            /// </summary>
            /// <returns></returns>
            public static int PageSize()
            {
                return PageSize(DefaultSource);
            }

            

            /// <summary>
            /// Regresa un objeto de tipo IDbConnection con una conexión abierta a la fuente de datos especificada
            /// </summary>
            /// <param name="sourceName"></param>
            /// <returns></returns>
            public static IDbConnection OpenConnection(string sourceName)
            {
                // Checked before the key lookup so an empty registry gives a readable
                // DataException instead of a null reference.
                if (DataSources == null || DataSources.Count == 0)
                    throw new DataException("No se ha registrado ningún origen de datos.");

                if (!DataSources.ContainsKey(sourceName))
                    throw new DataException("No se ha registrado un origne de datos con el nombre: " + sourceName);

                // A DataSource starts with an empty connection string, so a source registered
                // without one is rejected here.
                if (ConnectionString(sourceName) != string.Empty)
                {
                    IDbConnection connection = GetConnectionObject(sourceName);

                    connection.ConnectionString = ConnectionString(sourceName);
                    // Open and ConfigureConnection share the try, so a failure in either comes
                    // back as OpenConnectionException with the cause inside.
                    try
                    {
                        connection.Open();

                        ConfigureConnection(connection, sourceName);

                        return connection;
                    }
                    catch (Exception ex)
                    {
                        // The connection is not closed here; if Open succeeded and
                        // ConfigureConnection failed, it is left open.
                        throw new OpenConnectionException("Error al abrir la conexión a la base de datos.", ex);
                    }
                }
                else
                {
                    throw new OpenConnectionException("No se ha establecido una cadena de conexión " + sourceName);
                }
            }

            /// <summary>
            /// Regresa un objeto de tipo IDbConnection con una conexión abierta a la fuente de datos preterminada
            /// </summary>
            /// <returns></returns>
            public static IDbConnection OpenConnection()
            {
                return OpenConnection(DefaultSource);
            }

            /// <summary>
            /// Cierra la conexión con la base de datos especificada en el parámetro connection
            /// </summary>
            /// <param name="connection"></param>
            public static void CloseConnection(IDbConnection connection)
            {
                if (connection != null)
                    connection.Close();
            }

            /// <summary>
            /// Inicia una transacción sobre la conexión especificada en el parámetro connection
            /// </summary>
            /// <param name="connection"></param>
            /// <returns></returns>
            public static IDbTransaction BeginTransaction(IDbConnection connection)
            {
                // Throws NullReferenceException deliberately so a missing argument fails with the
                // Spanish message.
                if (connection == null)
                    throw new NullReferenceException("El parámetro de conexión no puede ser nulo.");

                return connection.BeginTransaction();
            }

            /// <summary>
            /// Efectua los cambios realizados dentro de la transacción especificada
            /// </summary>
            /// <param name="transaction"></param>
            public static void CommitTransaction(IDbTransaction transaction)
            {
                if (transaction == null)
                    throw new NullReferenceException("El parámetro de transacción no puede ser nulo.");

                transaction.Commit();
            }

            /// <summary>
            /// Deshace los cambios realizados dentro de la transacción especificada
            /// </summary>
            /// <param name="transaction"></param>
            public static void RollbackTransaction(IDbTransaction transaction)
            {
                if (transaction == null)
                    throw new NullReferenceException("El parámetro transacción no puede ser nulo.");

                transaction.Rollback();
            }

            /// <summary>
            /// Regresa el proveedor de datos para la conexión especificada
            /// </summary>
            /// <param name="connection"></param>
            /// <returns></returns>
            public static DataProvider GetConnectionProvider(IDbConnection connection)
            {
                // A null connection maps to the default source only when configured; with no
                // sources, null falls through to the DataException.
                if (Configured && connection == null)
                    return DataSources[DefaultSource].Provider;
                else if (connection is SqlConnection)
                    return DataProvider.Sql;
                else if (connection is OleDbConnection)
                    return DataProvider.OleDb;
                else
                    throw new DataException("No se logró determinar el proveedor de datos.");
            }
        }

        /// <summary>
        /// Settings of one named database source; Provider defaults to the first DataProvider enum
        /// value when not set.
        /// </summary>
        public class DataSource
        {
            public string Name { get; set; }
            public DataProvider Provider { get; set; }
            public string ConnectionString { get; set; }
            public int PageSize { get; set; }

            public DataSource(string name)
            {
                Name = name;
                ConnectionString = string.Empty;
            }
        }
    }
}
