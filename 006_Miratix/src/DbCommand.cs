/*
 * Wraps a provider-specific IDbCommand, chosen from the connection passed at construction, behind
 * one command type that the rest of the data layer uses. Properties and most Execute methods
 * forward to the inner command. ExecuteNonQuery instead converts failures into typed exceptions,
 * using GetExecuteSentence to attach a readable rendering of the statement and its parameter
 * values. Parameters go through a ParameterCollection built over the inner command's own
 * collection, so both views share the same parameters.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace Miratix
{
    namespace Data
    {
        public class DbCommand : System.ComponentModel.Component, IDbCommand
        {
            /// <summary>
            /// Set in the constructor; DataAdapter reads it, and its explicit interface setters
            /// replace it, to hand the native command to the adapter.
            /// </summary>
            internal IDbCommand InnerCommand; // del cual la clase se apoya
            private ParameterCollection _Parameters;

            #region IDbCommand Members

            public string CommandText
            {
                get
                {
                    return this.InnerCommand.CommandText;
                }
                set
                {
                    this.InnerCommand.CommandText = value;
                }
            }

            public int CommandTimeout
            {
                get
                {
                    return this.InnerCommand.CommandTimeout;
                }
                set
                {
                    this.InnerCommand.CommandTimeout = value;
                }
            }

            public CommandType CommandType
            {
                get
                {
                    return this.InnerCommand.CommandType;
                }
                set
                {
                    this.InnerCommand.CommandType = value;
                }
            }

            /// <summary>
            /// Changing the connection does not change the inner command's type, which is fixed by
            /// the provider resolved in the constructor.
            /// </summary>
            public IDbConnection Connection
            {
                get
                {
                    return this.InnerCommand.Connection;
                }

                set
                {
                    this.InnerCommand.Connection = value;
                }
            }

            /// <summary>
            /// The IDbCommand view exposes the native collection, while the public Parameters
            /// property returns the typed wrapper over it.
            /// </summary>
            IDataParameterCollection IDbCommand.Parameters
            {
                get
                {
                    return _Parameters.InnerParams;
                }
            }

            public ParameterCollection Parameters
            {
                get { return _Parameters; }
            }

            public IDbTransaction Transaction
            {
                get
                {
                    return this.InnerCommand.Transaction;
                }
                set
                {
                    this.InnerCommand.Transaction = value;
                }
            }

            public UpdateRowSource UpdatedRowSource
            {
                get
                {
                    return this.InnerCommand.UpdatedRowSource;
                }
                set
                {
                    this.InnerCommand.UpdatedRowSource = value;
                }
            }

            #endregion
            public DbCommand() : this(string.Empty)
            {            
            }

            public DbCommand(string commandText) : this(commandText, null)
            {
            }

            public DbCommand(string commandText, IDbConnection connection) : this(commandText, connection, null)
            {
            }

            public DbCommand(string commandText, IDbConnection connection, IDbTransaction transaction)
            {
                // A null connection resolves to the default data source's provider when one is
                // registered and throws DataException otherwise; connections other than
                // SqlConnection or OleDbConnection also throw.
                DataProvider provider = DataServices.GetConnectionProvider(connection);
                InnerCommand = DataServices.GetCommandObject(provider);

                InnerCommand.CommandText = commandText;
                InnerCommand.Connection = connection;
                InnerCommand.Transaction = transaction;

                // Built after InnerCommand exists because the collection captures that command's
                // Parameters.
                _Parameters = new ParameterCollection(InnerCommand);
            }

            #region IDbCommand Methods

            public void Cancel()
            {
                this.InnerCommand.Cancel();
            }

            public IDbDataParameter CreateParameter()
            {
                return this.InnerCommand.CreateParameter();
            }

            /// <summary>
            /// Only this Execute method translates failures; ExecuteReader and ExecuteScalar let
            /// provider exceptions through unchanged.
            /// </summary>
            public int ExecuteNonQuery()
            {
                int rows = 0;

                try
                {
                    rows = InnerCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // HandleException always throws, so the return below runs only on success;
                    // with a null connection and no registered data source, this provider lookup
                    // itself throws DataException in place of the original error.
                    DataProvider provider = DataServices.GetConnectionProvider(InnerCommand.Connection);
                    HandleException(ex, provider);
                }

                return rows;
            }

            public IDataReader ExecuteReader(CommandBehavior behavior)
            {
                return InnerCommand.ExecuteReader(behavior);
            }

            public IDataReader ExecuteReader()
            {
                return InnerCommand.ExecuteReader();
            }

            public object ExecuteScalar()
            {
                return InnerCommand.ExecuteScalar();
            }

            public void Prepare()
            {
                InnerCommand.Prepare();
            }

            #endregion

            #region MainFunctions

            private string GetExecuteSentence()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Sentencia ejecutada:\r\n");

                if (InnerCommand.CommandType == CommandType.StoredProcedure)
                {
                    sb.Append("EXEC " + InnerCommand.CommandText + " ");
                    for (int i = 0; i < InnerCommand.Parameters.Count; i++)
                    {
                        IDbDataParameter p = (IDbDataParameter)InnerCommand.Parameters[i];
                        if (i > 0)
                            sb.Append(", ");

                        if (p.Value == null)
                            sb.Append(p.ParameterName + "=null");
                        else
                            sb.Append(p.ParameterName + "=" + p.Value.ToString());
                    }
                }
                else
                {
                    // For text commands each parameter ends with a line break and the separator
                    // comes before the next one, so @a=1 and @b=2 give "@a=1", then ", @b=2" on
                    // the next line.
                    sb.Append(InnerCommand.CommandText + "\r\n");
                    sb.Append("Valores de parámetros: \r\n");

                    for (int i = 0; i < InnerCommand.Parameters.Count; i++)
                    {
                        IDbDataParameter p = (IDbDataParameter)InnerCommand.Parameters[i];
                        if (i > 0)
                            sb.Append(", ");

                        if (p.Value == null)
                            sb.Append(p.ParameterName + "=null");
                        else
                            sb.Append(p.ParameterName + "=" + p.Value.ToString());
                        sb.Append("\r\n");
                    }
                }

                return sb.ToString();
            }

            /// <summary>
            /// Always throws. SQL Server errors are matched by number against the DataServices
            /// codes for the given provider (547 foreign key, 2601 unique key, 50000 custom for
            /// Sql; 0 for any other provider), checked in that order.
            /// </summary>
            private void HandleException(Exception ex, DataProvider provider)
            {
                string sentencia = GetExecuteSentence(), msg = string.Empty;

                if (ex is System.Data.SqlClient.SqlException) // Excepciones SQL
                {
                    System.Data.SqlClient.SqlException sqlex = (System.Data.SqlClient.SqlException)ex;
                    if (sqlex.Number == DataServices.ForeignKeyError(provider))
                    {
                        msg = "Infracción a relación de tablas.\r\n" + sentencia;
                        throw new ForeignKeyException(msg, sqlex);
                    }
                    else if (sqlex.Number == DataServices.UniqueKeyError(provider))
                    {
                        msg = "Infracción a restricción unique.\r\n" + sentencia;
                        throw new UniqueKeyException(msg, sqlex);
                    }
                    else if (sqlex.Number == DataServices.CustomError(provider))
                    {
                        // Custom errors carry only the server's own message, without the statement
                        // text appended.
                        throw new CustomErrorException(sqlex.Message, sqlex);
                    }
                    else
                    {
                        msg = "Error al ejecutar el comando en la base de datos.\r\n" + sentencia;
                        throw new DataException(msg, sqlex);
                    }
                }

                // Any exception that is not a SqlException, including OleDb provider errors,
                // becomes a generic DataException with the statement text.
                msg = "Error al ejecutar el comando en la base de datos.\r\n" + sentencia;
                throw new DataException(msg, ex);
            }
            #endregion
        }
    }
}
