/*
 * Runs a SQL user-defined function by building a SELECT statement around it and executing that
 * statement through one shared command object. Connection, transaction, timeout and parameters all
 * live on that command, so they must be set before any Get or Fill call. Each query method follows
 * the same path: rebuild CommandText from Schema, Name, the parameter names and an optional
 * checked ORDER BY, run it, and turn any failure into a DataException that carries the statement
 * text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;

namespace Miratix.Data
{
    /// <summary>
    /// FunctionSQL permite ejecutar Funciones de usuario de SQL.
    /// </summary>
    public class FunctionSQL
    {
        private string _Schema;
        private string _Name;
        public IDbConnection Connection
        {
            get { return Command.Connection; }
            set { Command.Connection = value; }
        }
        public IDbTransaction Transaction
        {
            get { return Command.Transaction; }
            set { Command.Transaction = value; }
        }
        public string Schema
        {
            get { return _Schema; }
            set
            {
                _Schema = value;
                // Schema and Name both rebuild CommandText from the current pair, so setting them
                // in either order ends at "schema.name". Every query method overwrites CommandText
                // again before it runs.
                Command.CommandText = _Schema + "." + _Name;
            }
        }
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                Command.CommandText = _Schema + "." + _Name;
            }
        }
        /// <summary>
        /// Output table name. The query methods that take a name only replace it when the argument
        /// is not empty, so passing "" keeps the earlier value.
        /// </summary>
        public string TableName { get; set; }
        public int CommandTimeOut
        {
            get { return Command.CommandTimeout; }
            set { Command.CommandTimeout = value; }
        }
        public ParameterCollection Parameters
        {
            get { return Command.Parameters; }
        }
        public string SortExpression { get; set; }
        /// <summary>
        /// Every public property except TableName and SortExpression reads or
        /// writes this command. It is created in the constructor.
        /// </summary>
        DbCommand Command = null;

        public FunctionSQL(string schema, string name, IDbConnection connection, IDbTransaction transaction)
        {
            Command = new DbCommand();
            Command.Connection = connection;
            Command.Transaction = transaction;
            // Schema is set before Name, so CommandText briefly holds "schema." until the next
            // line completes it.
            Schema = schema;
            Name = name;
            SortExpression = string.Empty;
        }
        public FunctionSQL(string schema, string name, IDbConnection connection) : this(schema, name, connection, null) { }
        public FunctionSQL(string schema, string name) : this(schema, name, null) { }
        public FunctionSQL() : this(string.Empty, string.Empty) { }

        /// <summary>
        /// Obtiene el primer valor de los resultados de la función.
        /// </summary>
        public object GetScalar()
        {
            object res = new object();
            // Parameter names go straight into the call, so with @id and @fecha the statement
            // becomes "select dbo.fn(@id,@fecha)", and their values are bound from the command's
            // parameters.
            string s = "select " + Schema + "." + Name + getParamsString();
            Command.CommandText = s;
            try
            {
                res = Command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                // HandleDataException always throws, so the method only returns after
                // ExecuteScalar has succeeded.
                HandleDataException("Error al obtener el valor de la función SQL.", s, ex);
            }
            return res;
        }


        /// <summary>
        /// Obtiene los resultados de la función
        /// </summary>
        /// <param name="tableName">nombre de la tabla de salida</param>
        public DataSet GetDataSet(string tableName)
        {
            if (tableName != string.Empty)
            {
                TableName = tableName;
            }

            string s = "select * from " + Schema + "." + Name + getParamsString();
            s += getOrderByString();
            Command.CommandText = s;
            DataAdapter da = new DataAdapter(Command);
            DataSet dataSet = new DataSet();
            // The DataSet starts with one empty table, which receives the result rows.
            dataSet.Tables.Add();
            try
            {
                dataSet.Tables[0].TableName = tableName;
                da.Fill(dataSet.Tables[0]);
            }
            catch (Exception exc)
            {
                HandleDataException("Error al ejecutar la funcion SQL.", s, exc);
            }
            return dataSet;
        }

        /// <summary>
        /// Obtiene los resultados de la función SQL
        /// </summary>
        /// <param name="tableName">nombre de la tabla de salida</param>
        public DataTable GetTable(string tableName)
        {
            if (tableName != string.Empty)
            {
                TableName = tableName;
            }

            // Table-valued form of the call. The same text is built in GetDataSet, both Fill
            // overloads and GetReader.
            string s = "select * from " + Schema + "." + Name + getParamsString();
            s += getOrderByString();
            Command.CommandText = s;
            DataAdapter da = new DataAdapter(Command);
            // The table takes TableName, which may be a value kept from an earlier call when the
            // argument was empty.
            DataTable dataTable = new DataTable(TableName);
            try
            {
                da.Fill(dataTable);
            }
            catch (Exception exc)
            {
                HandleDataException("Error al ejecutar la funcion SQL.", s, exc);
            }
            return dataTable;
        }
        public DataTable GetTable()
        {
            return GetTable(TableName);
        }

        public void Fill(DataSet dataSet, string tableName)
        {
            if (tableName != string.Empty)
            {
                TableName = tableName;
            }

            string s = "select * from  " + Schema + "." + Name + getParamsString();
            s += getOrderByString();
            Command.CommandText = s;
            DataAdapter da = new DataAdapter(Command);
            // Requires a DataSet that already holds at least one table. The first table is renamed
            // to TableName, then looked up by that name for the fill.
            dataSet.Tables[0].TableName = TableName;
            try
            {
                da.Fill(dataSet.Tables[TableName]);
            }
            catch (Exception exc)
            {
                HandleDataException("Error al ejecutar la funcion SQL.", s, exc);
            }
        }

        /// <summary>
        /// Fills the table passed in and leaves TableName unchanged.
        /// </summary>
        public void Fill(DataTable table)
        {
            string s = "select * from " + Schema + "." + Name + getParamsString();
            s += getOrderByString();
            Command.CommandText = s;
            DataAdapter da = new DataAdapter(Command);
            try
            {
                da.Fill(table);
            }
            catch (Exception exc)
            {
                HandleDataException("Error al ejecutar la funcion de SQL.", s, exc);
            }
        }
        public IDataReader GetReader(CommandBehavior behavior)
        {
            string s = "select * from " + Schema + "." + Name + getParamsString();
            s += getOrderByString();
            Command.CommandText = s;
            System.Data.IDataReader dataReader = null;
            try
            {
                // The reader is handed to the caller, who must close it. The behavior value is
                // passed through unchanged.
                dataReader = Command.ExecuteReader(behavior);
            }
            catch (Exception exc)
            {
                HandleDataException("Error al ejecutar la funcion de SQL. ", s, exc);
            }
            return dataReader;
        }
        public IDataReader GetReader()
        {
            return GetReader(CommandBehavior.Default);
        }

        /// <summary>
        /// Lists the parameter names in collection order, separated by commas. With no parameters
        /// it returns "()".
        /// </summary>
        private string getParamsString()
        {
            int i;
            StringBuilder sb = new StringBuilder();
            sb.Append("(");
            for (i = 0; (i < Command.Parameters.Count); i++)
            {
                if (i > 0)
                {
                    sb.Append(",");
                }
                sb.Append(Command.Parameters[i].ParameterName);
            }
            sb.Append(")");
            return sb.ToString();
        }

        private string getOrderByString()
        {
            // A null or blank SortExpression adds no ORDER BY.
            string sort = SortExpression == null ? string.Empty : SortExpression.Trim();
            if (sort == string.Empty)
                return string.Empty;
            // An identifier is a bracketed name (with ]] for a literal bracket), a double-quoted
            // name (with "" for a literal quote), or a plain name that starts with a letter, _, @
            // or #.
            const string ident = @"(?:\[(?:[^\]]|\]\])+\]|""(?:[^""]|"""")+""|[A-Za-z_@#][\w@#$]*)";
            // A term is a dotted identifier or a column position in digits, optionally followed by
            // ASC or DESC. For example "t.Nombre desc, 2" matches.
            const string term = @"(?:" + ident + @"(?:\s*\.\s*" + ident + @")*|\d+)(?:\s+(?:ASC|DESC))?";
            const string pattern = @"^" + term + @"(?:\s*,\s*" + term + @")*$";
            // Because this check runs before the statement is executed and outside any try, text
            // such as "Nombre; drop" raises a DataException with only the sort message and is
            // never sent to the server.
            if (!Regex.IsMatch(sort, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
                throw new DataException("La expresión de ordenamiento no es válida: " + sort);
            return " ORDER BY " + sort;
        }

        /// <summary>
        /// Builds the message as the custom text, a line break, a label, then the full statement.
        /// It throws a DataException that keeps the original exception as its inner exception.
        /// </summary>
        private void HandleDataException(string customMessage, string sentence, Exception exc)
        {
            string s = customMessage + "\n"; ;
            s += "Sentencia ejecutada: \n";
            s += sentence;
            throw new DataException(s.ToString(), exc);
        }

    }
}
