/*
 * Reads from and inserts into one SQL Server table described by the parameter list. Read and Write
 * both call LoadParameters first, which fills the connection and table properties and rejects
 * missing required values. Read builds a SELECT of the fields' Field names, ordered by OrderColumn
 * and optionally filtered by Conditions, and loads the result into a DataTable. Write builds one
 * parameterized INSERT with the same column order and runs it once per row of the supplied table.
 * Identifiers go inside brackets after EscapeIdentifier doubles any closing bracket.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Miratix.Kernel.Business;

namespace Miratix.Business.Translator
{
    public class SqlDriver: IDriver
    {
        public string Server
        {
            get;
            set;
        }

        public string Database
        {
            get;
            set;
        }

        public string UserName
        {
            get;
            set;
        }

        public string Passwd
        {
            get;
            set;
        }

        /// <summary>
        /// When a statement is built, an empty Schema is replaced by "dbo" and that value is stored
        /// back on this property.
        /// </summary>
        public string Schema
        {
            get;
            set;
        }

        public string Table
        {
            get;
            set;
        }

        /// <summary>
        /// Optional; when non-empty it is placed after WHERE exactly as given, so it must be valid
        /// T-SQL for the selected table.
        /// </summary>
        public string Conditions
        {
            get;
            set;
        }

        public void Execute(string sentence, ParameterInfo[] parameters, FieldInfo[] fields)
        {
            throw new System.NotImplementedException();
        }

        public DataTable ExecuteRead(string sentence, ParameterInfo[] parameters, FieldInfo[] fields)
        {
            throw new System.NotImplementedException();
        }

        public DataTable Read(ParameterInfo[] parameters, FieldInfo[] fields)
        {
            try
            {
                LoadParameters(parameters);


                var fieldsSel = fields.ToList().OrderBy(f => f.OrderColumn).ToList();
                StringBuilder sb = new StringBuilder("SELECT ");
                bool firstElement = true;
                fieldsSel.ForEach(field =>
                {
                    if (!firstElement)
                    {
                        sb.Append(", ");
                    }
                    else
                    {
                        firstElement = false;
                    }
                    // Example: fields Id (OrderColumn 1) and Name (2), an empty Schema, Table
                    // Person and Conditions "Id > 5" produce SELECT [Id], [Name] FROM
                    // [dbo].[Person] WHERE Id > 5.
                    sb.Append("[").Append(EscapeIdentifier(field.Field)).Append("]");
                });

                sb.Append(" FROM [");
                
                // The if covers only the assignment; the schema is appended on every call.
                if (Schema == string.Empty) Schema = "dbo"; sb.Append(EscapeIdentifier(Schema));
                sb.Append("].[");
                sb.Append(EscapeIdentifier(Table));
                sb.Append("]");

                if (!string.IsNullOrEmpty(Conditions))
                {
                    sb.Append(" WHERE ");
                    sb.Append(Conditions);
                }

                // Create the DataSet
                var dataSet = new DataTable();

                // Open the Connection
                string connectionString = $"Data Source={Server};Initial Catalog={Database};User ID={UserName};Password={Passwd}";
                SqlConnection connection = new SqlConnection(connectionString);
                
                    try
                    {
                        connection.Open();
                       
                        var adapter = new SqlCommand(sb.ToString(), connection);
                        using (SqlDataReader reader = adapter.ExecuteReader())
                        {
                            // DataTable.Load creates the columns from the result set, so they are
                            // named by field.Field and not by field.Name as in the file-reading
                            // drivers.
                            dataSet.Load(reader);
                        }

                        adapter.Dispose();
                    }
                    finally
                    {
                        // Runs even when the query fails, and closes the connection only if Open
                        // succeeded.
                        if (connection != null && connection.State == ConnectionState.Open)
                            connection.Close();
                    }
                
                return dataSet;
            }
            catch (BusinessException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new BusinessException("Error reading data ", e);
            }
        }

        public void Write(ParameterInfo[] parameters, FieldInfo[] fields, DataTable data)
        {
            try
            {
                LoadParameters(parameters);

                // Columns and @ placeholders are built from this one ordered list, so the nth
                // column matches the nth placeholder.
                var fieldsSel = fields.ToList().OrderBy(f => f.OrderColumn).ToList();
                StringBuilder stringColumns = new StringBuilder();
                StringBuilder stringParams = new StringBuilder();
                StringBuilder sb = new StringBuilder();

                bool firstElement = true;
                fieldsSel.ForEach(field =>
                {
                    if (!firstElement)
                    {
                        stringColumns.Append(", ");
                        stringParams.Append(", ");
                    }
                    else
                    {
                        firstElement = false;
                    }
                    stringColumns.Append("[").Append(EscapeIdentifier(field.Field)).Append("]");
                    // The placeholder uses field.Field without escaping, so Field must also be
                    // usable as a T-SQL parameter name.
                    stringParams.Append("@").Append(field.Field);
                });

                var columns = stringColumns.ToString();
                var paramColumns = stringParams.ToString();

                sb.Append("INSERT INTO [");

                if (Schema == string.Empty) Schema = "dbo";
                sb.Append(EscapeIdentifier(Schema));
                sb.Append("].[");
                sb.Append(EscapeIdentifier(Table));
                sb.Append("] (");
                sb.Append(stringColumns);
                sb.Append(") VALUES (");
                sb.Append(stringParams);
                // Example: fields Id and Name, Table Person and an empty Schema give INSERT INTO
                // [dbo].[Person] ([Id], [Name]) VALUES (@Id, @Name).
                sb.Append(")");

                // Create the DataSet
                var dataSet = new DataTable();

                // Open the Connection
                string connectionString = $"Data Source={Server};Initial Catalog={Database};User ID={UserName};Password={Passwd}";
                SqlConnection connection = new SqlConnection(connectionString);
                
                    try
                    {
                        connection.Open();
                        // Each row gets its own command on the one open connection and no
                        // transaction wraps them, so rows inserted before a failing row stay in
                        // the table.
                        foreach (DataRow dr in data.Rows)
                        {

                            SqlCommand command = new SqlCommand(sb.ToString(), connection);

                            fieldsSel.ForEach(field =>
                            {
                                // Values are looked up by field.Field, so data must have columns
                                // with the database names; a missing column throws and is reported
                                // as a BusinessException.
                                var val = dr[field.Field];
                                if (val != null)
                                {
                                    command.Parameters.Add(new SqlParameter(field.Field, val));
                                }
                                else
                                {
                                    command.Parameters.Add(new SqlParameter(field.Field, System.DBNull.Value));
                                }
                            });
                            command.ExecuteNonQuery();
                            command.Dispose();
                        }

                    }
                    finally
                    {
                        if (connection != null && connection.State == ConnectionState.Open)
                            connection.Close();
                    }
                
            }
            catch (BusinessException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new BusinessException("Error reading data ", e);
            }
        }

        /// <summary>
        /// Doubling ] lets any name sit inside brackets; for example, a]b is emitted as [a]]b].
        /// null stays null.
        /// </summary>
        private static string EscapeIdentifier(string name)
        {
            return name?.Replace("]", "]]");
        }

        /// <summary>
        /// Copies the recognized parameters onto the properties, preferring Value and falling back
        /// to DefaultValue. Conditions takes Value only and is never required. Values persist on
        /// the instance, so a later call that omits a parameter keeps the earlier one. Only null is
        /// rejected; empty strings pass.
        /// </summary>
        private void LoadParameters(ParameterInfo[] parameters)
        {
            parameters.ToList().ForEach(parameter =>
            {
                switch (parameter.Field)
                {
                    case "Server":
                        Server = parameter.Value ?? parameter.DefaultValue;
                        break;
                    case "Database":
                        Database = parameter.Value ?? parameter.DefaultValue;
                        break;
                    case "UserName":
                        UserName = parameter.Value ?? parameter.DefaultValue;
                        break;
                    case "Passwd":
                        Passwd = parameter.Value ?? parameter.DefaultValue;
                        break;
                    case "Schema":
                        Schema = parameter.Value ?? parameter.DefaultValue;
                        break;
                    case "Table":
                        Table = parameter.Value ?? parameter.DefaultValue;
                        break;
                    case "Conditions":
                        Conditions = parameter.Value;
                        break;
                }
            });

            if (Server == null)
            {
                throw new BusinessException("Server not found. Please add content to parameters collection");
            }
            if (Database == null)
            {
                throw new BusinessException("Database not found. Please add content to parameters collection");
            }
            if (UserName == null)
            {
                throw new BusinessException("User name not found. Please add content to parameters collection");
            }
            if (Passwd == null)
            {
                throw new BusinessException("Password not found. Please add content to parameters collection");
            }
            if (Schema == null)
            {
                throw new BusinessException("Schema not found. Please add content to parameters collection");
            }
            if (Table == null)
            {
                throw new BusinessException("Table not found. Please add content to parameters collection");
            }
        }
    }
}
