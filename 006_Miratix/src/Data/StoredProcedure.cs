/*
 * Wraps one stored-procedure command for callers: the schema and name set its command text, and
 * its connection, transaction, timeout and parameters pass straight through to that command. The
 * query methods run it through a scalar call, a data adapter fill or a reader. A failure in any of
 * them is rethrown with the EXEC text and parameter values by one shared helper. The Execute
 * overloads run it as a non-query, optionally setting one parameter first. Connection, transaction
 * and parameters must be in place before any run method is called.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Text;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace Miratix.Data
{
    public class StoredProcedure : System.ComponentModel.Component
    {

        private string _Name;
        /// <summary>
        /// Every property except TableName reads or writes this command, so it must exist before
        /// any property setter runs.
        /// </summary>
        private DbCommand Command;

        [Description("Conexión donde se ejecutará el Stored Procedure")]
        public IDbConnection Connection
        {
            get { return Command.Connection; }
            set { Command.Connection = value; }
        }
        [Browsable(false)]
        public IDbTransaction Transaction
        {
            get { return Command.Transaction; }
            set { Command.Transaction = value; }
        }

        [Description("Nombre del Stored Procedure que se ejecutará")]
        [DefaultValue("")]
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                // Rebuilt on every set so Name and Schema stay in sync; schema "dbo" and name
                // "GetOrders" give "dbo.GetOrders".
                Command.CommandText = _Schema + "." + _Name;
            }
        }
        private string _Schema = "dbo";
        [Description("Nombre del Schema al que pertenece el Stored Procedure que se ejecutara")]
        [DefaultValue("")]
        public string Schema
        {
            get { return _Schema; }
            set
            {
                _Schema = value;
                // Same rebuild as in Name; setting Schema before Name briefly leaves text such as
                // "sales." until Name is assigned.
                Command.CommandText = _Schema + "." + _Name;
            }
        }
        private string _TableName = "StoredProc";
        [Description("Nombre que se dará a la tabla en los métodos que devuelvan datatable o dataset.")]
        [DefaultValue("StoredProc")]
        public string TableName
        {
            get { return _TableName; }
            set { _TableName = value; }
        }
        [Description("Tiempo de espera para la ejecución del Stored Proc")]
        [DefaultValue(120)]
        public int CommandTimeOut
        {
            get { return Command.CommandTimeout; }
            set { Command.CommandTimeout = value; }
        }
        [Description("Parámetros del stored procedure")]
        public ParameterCollection Parameters
        {
            get { return Command.Parameters; }
        }

        /// <summary>
        /// The command is created first because the Schema and Name setters below write to it.
        /// </summary>
        public StoredProcedure(string schema, string name, IDbConnection connection, IDbTransaction transaction)
        {
            Command = new DbCommand();
            Command.Connection = connection;
            Command.Transaction = transaction;
            Command.CommandType = System.Data.CommandType.StoredProcedure;
            Schema = schema;
            Name = name;
        }
        public StoredProcedure(string schema, string name, IDbConnection connection) : this(schema, name, connection, null) { }
        public StoredProcedure(string schema, string name) : this(schema, name, null) { }
        /// <summary>
        /// Leaves the command text as "dbo." until Name is set.
        /// </summary>
        public StoredProcedure() : this("dbo", String.Empty) { }

        /// <summary>
        /// Always throws, so callers never reach their return with a partial result after a
        /// failure.
        /// </summary>
        private void HandleDataException(string customMessage, System.Exception Exc)
        {
            StringBuilder Sentence = new StringBuilder();
            Sentence.Append(customMessage + "\n");
            Sentence.Append("Sentencia ejecutada: \n");
            // For procedure "dbo.P" with @a = 1 and @b unset, the message reads "EXEC dbo.P @a =
            // 1, @b = Nothing".
            Sentence.Append("EXEC " + this.Command.CommandText + " ");
            DbCommand command = this.Command;
            int Counter = 0;
            int loopTo = command.Parameters.Count - 1;
            for (Counter = 0; Counter <= loopTo; Counter++)
            {
                IDbDataParameter parameter = command.Parameters[Counter];
                if (Counter > 0)
                    Sentence.Append(", ");
                // Only a null reference prints "Nothing"; DBNull.Value is not null and prints
                // through ToString as an empty string.
                if (parameter.Value == null)
                {
                    Sentence.Append(parameter.ParameterName + " = Nothing");
                }
                else
                {
                    Sentence.Append(parameter.ParameterName + " = " + parameter.Value.ToString());
                }
            }
            // The original exception is kept as the inner exception so its details are not lost.
            throw new DataException(Sentence.ToString(), Exc);
        }

        public object GetScalar()
        {
            // Stays null only if the procedure returns no value, since a failure throws before the
            // return.
            object ret = null;
            try
            {
                ret = this.Command.ExecuteScalar();
            }
            catch (System.Exception exc)
            {
                this.HandleDataException("Error al ejecutar el procedimiento almacenado.", exc);
            }
            return ret;
        }

        public System.Data.DataSet GetDataset(string tableName)
        {
            // This local shadows the Command field; the field is what the adapter receives.
            DataAdapter Command = new DataAdapter(this.Command);
            // The given name is used both for the DataSet and for the table filled inside it.
            System.Data.DataSet ret = new System.Data.DataSet(tableName);
            try
            {
                Command.Fill(ret, tableName);
            }
            catch (System.Exception exc)
            {
                HandleDataException("Error al ejecutar el procedimiento almacenado.", exc);
            }
            return ret;
        }

        public System.Data.DataSet GetDataset()
        {
            // Uses TableName, which defaults to "StoredProc".
            return this.GetDataset(this._TableName);
        }

        public System.Data.DataTable GetTable(string tableName)
        {
            DataAdapter Command = new DataAdapter(this.Command);
            System.Data.DataTable ret = new System.Data.DataTable(tableName);
            try
            {
                Command.Fill(ret);
            }
            catch (System.Exception exc)
            {
                this.HandleDataException("Error al ejecutar el procedimiento almacenado.", exc);
            }
            return ret;
        }
        public System.Data.DataTable GetTable()
        {
            return this.GetTable(this._TableName);
        }
        /// <summary>
        /// Returns the same DataSet passed in, with the named table filled.
        /// </summary>
        public System.Data.DataSet Fill(System.Data.DataSet dataSet, string tableName)
        {
            DataAdapter Command = new DataAdapter(this.Command);
            try
            {
                Command.Fill(dataSet, tableName);
            }
            catch (System.Exception exc)
            {
                this.HandleDataException("Error al ejecutar el procedimiento almacenado.", exc);
            }
            return dataSet;
        }
        /// <summary>
        /// Returns the same DataTable passed in, so calls can be chained.
        /// </summary>
        public System.Data.DataTable Fill(System.Data.DataTable dataTable)
        {
            DataAdapter Command = new DataAdapter(this.Command);
            try
            {
                Command.Fill(dataTable);
            }
            catch (System.Exception exc)
            {
                this.HandleDataException("Error al ejecutar el procedimiento almacenado.", exc);
            }
            return dataTable;
        }

        /// <summary>
        /// The open reader goes to the caller, who must close it; the behavior flag is passed
        /// unchanged to ExecuteReader.
        /// </summary>
        public System.Data.IDataReader GetReader(System.Data.CommandBehavior behavior)
        {
            System.Data.IDataReader ret = null;
            try
            {
                ret = this.Command.ExecuteReader(behavior);
            }
            catch (System.Exception exc)
            {
                this.HandleDataException("Error al ejecutar el procedimiento almacenado.", exc);
            }
            return ret;
        }
        public System.Data.IDataReader GetReader()
        {
            return this.GetReader(System.Data.CommandBehavior.Default);
        }
        /// <summary>
        /// Unlike the query methods, this runs without the catch, so errors propagate without the
        /// EXEC text.
        /// </summary>
        public int Execute()
        {
            return this.Command.ExecuteNonQuery();
        }
        public int Execute(string paramName, string paramValue)
        {
            DbCommand command = this.Command;
            // The parameter stays in Parameters after the call, so calling again with the same
            // name reuses that parameter and only replaces its value.
            IDbDataParameter parameter = command.Parameters.Contains(paramName) ? command.Parameters[paramName] : command.Parameters.Add(paramName, System.Data.DbType.String);
            // Forced to String even when an existing parameter with this name had another type.
            parameter.DbType = System.Data.DbType.String;
            parameter.Value = paramValue;
            // Returns the affected-row count from ExecuteNonQuery; errors here are not wrapped
            // either.
            return this.Command.ExecuteNonQuery();
        }
        public int Execute(string paramName, int paramValue)
        {
            DbCommand command = this.Command;
            // As above, a parameter already added with this name is reused.
            IDbDataParameter parameter = command.Parameters.Contains(paramName) ? command.Parameters[paramName] : command.Parameters.Add(paramName, System.Data.DbType.Int32);
            // Forced to Int32 even when an existing parameter with this name had another type.
            parameter.DbType = System.Data.DbType.Int32;
            parameter.Value = paramValue;
            return this.Command.ExecuteNonQuery();
        }
    }
}
