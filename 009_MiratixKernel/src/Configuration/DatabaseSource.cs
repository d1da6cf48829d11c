/*
 * Reads and writes configuration parameters through database functions and a stored procedure.
 * Every call opens its own connection from DataServices and closes it in a finally block. Lookups
 * take a path plus a key, and GetSection also copies each row it reads into the inherited Cache by
 * key name. Any failure inside a try goes to HandleException, which always throws a
 * ConfigurationException carrying the path, key and Source. Because of that, each return statement
 * is reached only on success.
 */
using System;
using System.Data;
using Miratix.Data;

namespace Miratix.Kernel.Configuration
{
    /// <summary>
    /// Representa un origen de las configuraciones de una aplicación en una base de datos
    /// </summary>
    public class DatabaseSource : ConfigurationSource
    {
        public override string GetValue(string path, string parameterName)
        {
            string valor = string.Empty;
            // The connection opens before the try, so a failure to open reaches the caller
            // unwrapped and no Close is attempted.
            IDbConnection connection = DataServices.OpenConnection();
            try
            {
                Miratix.Data.FunctionSQL function = new Miratix.Data.FunctionSQL("dbo", "fxParamGetValue",connection);
                function.Parameters.Add("@Path").Value = path;
                function.Parameters.Add("@Key").Value = parameterName;
                // If the function returns null, ToString throws, and the caller gets a
                // ConfigurationException instead of an empty string.
                valor = function.GetScalar().ToString();
            }
            catch (Exception ex)
            {
                HandleException("Error al obtener sección de parámetros.", path, string.Empty, string.Empty, ex);
            }
            finally
            {
                connection.Close();
            }
            return valor;
        }

        public override ParameterCollection GetSection(string path)
        {
            ParameterCollection collection = new ParameterCollection();
            IDbConnection connection = DataServices.OpenConnection();
            try
            {
                Miratix.Data.FunctionSQL function = new Miratix.Data.FunctionSQL("dbo", "fxParamGetSection", connection);
                function.Parameters.Add("@Path").Value = path;
                DataTable table = function.GetTable();
                // Each row must have Key and Value columns; an empty table yields an empty
                // collection.
                foreach (DataRow row in table.Rows)
                {
                    Parameter param = new Parameter(row["Key"].ToString(), row["Value"].ToString());
                    collection.Add(param);
                    // The indexer overwrites, so a key repeated in the result keeps the last row's
                    // value in Cache while the collection holds every row.
                    Cache[param.Name] = param.Value;
                }
            }
            catch (Exception ex)
            {
                HandleException("Error al obtener sección de parámetros.", path, string.Empty, string.Empty, ex);
            }
            finally
            {
                connection.Close();
            }
            return collection;
        }

        public override void SetValue(string path, string key, string value)
        {
            IDbConnection connection = DataServices.OpenConnection();
            try
            {
                Miratix.Data.StoredProcedure sp = new Miratix.Data.StoredProcedure("dbo", "spParamSetValue",connection);
                sp.Parameters.Add("@Path").Value = path;
                sp.Parameters.Add("@Key").Value = key;
                sp.Parameters.Add("@Value").Value = value;
                sp.Execute();
            }
            catch (Exception ex)
            {
                HandleException("Error al establecer el valor del parámetro solicitado.", path, key, value, ex);
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Does the same write as the string overload, with the key and value taken from the
        /// Parameter's Name and Value.
        /// </summary>
        public override void SetValue(string path, Parameter paramter)
        {
            IDbConnection connection = DataServices.OpenConnection();
            try
            {
                Miratix.Data.StoredProcedure sp = new Miratix.Data.StoredProcedure("dbo", "spParamSetValue", connection);
                sp.Parameters.Add("@Path").Value = path;
                sp.Parameters.Add("@Key").Value = paramter.Name;
                sp.Parameters.Add("@Value").Value = paramter.Value;
                sp.Execute();
            }
            catch (Exception ex)
            {
                HandleException("Error al establecer el valor del parámetro solicitado.", path, paramter.Name, paramter.Value, ex);
            }
            finally
            {
                connection.Close();
            }
        }
    }
}
