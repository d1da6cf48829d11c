#region Using Directives

using System;
using System.Text;
using System.Data;

#endregion

namespace Miratix.Data
{
	/// <summary>
	/// Encapsulates an SQL expression or command.
	/// </summary>
	/// <remarks>
	/// This class holds an instance of DbCommand and infers information 
	/// about what DbType to use (for Parameters) from System.Type. 
	/// </remarks>
	public class SentenceSQL
	{

		#region Private Members

		/// <summary>
		/// This is the default table name used by the overloads of GetDataSet and GetTable that
		/// take no name.
		/// </summary>
		private string _TableName = "StoreProc";
		DbCommand Command = null;

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the Transact-SQL statement or stored procedure.
		/// </summary>
		public string Sentence
		{
			get { return this.Command.CommandText; }
			set { this.Command.CommandText = value; }
		}
		/// <summary>
		/// Gets the <see cref="IDbConnection">connection</see> object used by the <see cref="SentenceSQL">instance</see> of DbInstruction.
		/// </summary>
		/// <value>A <see cref="IDbConnection"/> object.</value>
		public IDbConnection Connection
		{
			get { return this.Command.Connection; }
			set { this.Command.Connection = value; }
		}
		/// <summary>
		/// Gets or sets the <i>DbTransaction</i>
		/// </summary>
		/// <value>A <i>DbTransaction</i> object</value>
		public IDbTransaction Transaction
		{
			get { return this.Command.Transaction; }
			set { this.Command.Transaction = value; }
		}
		/// <summary>
		/// Gets or sets the table name.
		/// </summary>
		public string TableName
		{
			get { return this._TableName; }
			set { this._TableName = value; }
		}
		/// <summary>
		/// Gets or sets the wait time before terminating the attempt 
		/// to execute a command and generating an error.
		/// </summary>
		public int CommandTimeOut
		{
			// Zero means no time limit, and negative values are rejected by the command.
			get { return this.Command.CommandTimeout; }
			set { this.Command.CommandTimeout = value; }
		}
		/// <summary>
		/// Gets the <see cref="ParameterCollection">parameter collection</see>.
		/// </summary>
		public ParameterCollection Parameters
		{
			get { return this.Command.Parameters; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SentenceSQL"/> class.
		/// </summary>
		public SentenceSQL() : this(String.Empty) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="SentenceSQL"/> class 
		/// with the sentence.
		/// </summary>
		/// <param name="sentence">The sentence.</param>
		public SentenceSQL(string sentence) : this(sentence, null) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="SentenceSQL"/> class 
		/// with the sentence and connection.
		/// </summary>
		/// <param name="sentence">The sentence.</param>
		/// <param name="connection">The connection.</param>
		public SentenceSQL(string sentence, IDbConnection connection) : this(sentence, connection, null) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="SentenceSQL"/> class 
		/// with the sentence, connection and transaction.
		/// </summary>
		/// <param name="sentence">The sentence.</param>
		/// <param name="connection">The connection.</param>
		/// <param name="transaction">The transaction.</param>
		public SentenceSQL(string sentence, IDbConnection connection, IDbTransaction transaction)
		{
			// The command keeps a reference to the given connection and transaction. Opening and
			// committing them remain the caller's job.
			this.Command = new DbCommand(sentence, connection, transaction);
			// The statement is always sent as plain text. Stored procedures need the full call
			// syntax in Sentence because the command type cannot be changed through this class.
			this.Command.CommandType = CommandType.Text;
			this.Command.CommandText = sentence;
		}

		#endregion

		#region Private Helper Methods

		/// <summary>
		/// Handles data exceptions.
		/// </summary>
		/// <param name="customMessage">The custom message.</param>
		/// <param name="ex">The exception to handle.</param>
		private void HandleDataException(string customMessage, Exception ex)
		{
			int i = 0;
			StringBuilder sb = new StringBuilder();

			sb.Append(customMessage + "\n");
			sb.Append("Sentencia ejecutada: \n");
			sb.Append(this.Command.CommandText + "\n");
			sb.Append("Valores de parámetros: \n");

			// Builds a diagnostic message holding the statement text and every parameter value,
			// then always throws a DataException wrapping the original exception. Callers never
			// get control back after this method is called.
			for (i = 0; i < this.Command.Parameters.Count; i++)
			{
				IDataParameter parameter = this.Command.Parameters[i];
				
				// A null Value is written as "null" because calling ToString on it would throw
				// inside the handler and hide the original error.
				if (parameter.Value == null)
				{
					sb.Append(parameter.ParameterName + " = null");
				}
				else
				{
					sb.Append(parameter.ParameterName + " = " + parameter.Value.ToString());
				}

				sb.Append("\n");
			}
			throw new DataException(sb.ToString(), ex);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Executes a Transact-SQL statement against the connection.
		/// </summary>
		public void Execute()
		{
			// Unlike the other execution methods, this call is not wrapped, so failures surface as
			// the provider's own exception without the statement or parameter values.
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Fills a <see cref="DataSet">dataset</see> and return it.
		/// </summary>
		/// <returns>A <see cref="DataSet"/> object.</returns>
		public DataSet GetDataSet()
		{
			return this.GetDataSet(this._TableName);
		}

		/// <summary>
		/// Fills a <see cref="DataSet">dataset</see> and return it.
		/// </summary>
		/// <returns>A <see cref="DataSet"/> object.</returns>
		/// <exception cref="DataException">An error ocurred while setting the dataset.</exception>
		public DataSet GetDataSet(string tableName)
		{
			DataAdapter adapter = new DataAdapter(this.Command);
			// The dataset and the filled table share the same name. When no name is given, both
			// are called "StoreProc".
			DataSet dataSet = new DataSet(tableName);
			
			try
			{
				adapter.Fill(dataSet, tableName);
			}
			catch(Exception ex)
			{
				// HandleDataException always throws, so the return below runs only when Fill
				// succeeds.
				this.HandleDataException("Error al ejecutar la instrucción; ", ex);
			}
						
			return dataSet;
		}

		/// <summary>
		/// Fills a <see cref="DataSet">dataset</see> from a start record 
		/// to an end record and return.
		/// </summary>
		/// <param name="startRecord">The start record.</param>
		/// <param name="endRecord">The end record.</param>
		/// <returns>A <see cref="DataSet"/> object.</returns>
		public DataSet GetDataSet(string tableName, int startRecord, int endRecord)
		{
			DataAdapter adapter = new DataAdapter(this.Command);
			DataSet dataSet = new DataSet(tableName);

			try
			{
				// The fill window is passed to the adapter as given. The third argument is used by
				// Fill as a record count rather than an end position, so startRecord 10 and
				// endRecord 5 fill up to five rows beginning at row 10.
				adapter.Fill(dataSet, startRecord, endRecord, tableName);
			}
			catch (Exception ex)
			{
				this.HandleDataException("Error al ejecutar la instrucción; ", ex);
			}

			return dataSet;
		}

		/// <summary>
		/// Fills a <see cref="DataTable">table</see> and return it.
		/// </summary>
		/// <returns>A <see cref="DataSet">table</see> object.</returns>
		public DataTable GetTable()
		{
			return this.GetTable(this._TableName);
		}
		
		/// <summary>
		/// Fills a <see cref="DataTable">table</see> and return it.
		/// </summary>
		/// <returns>A <see cref="DataSet">table</see> object.</returns>
		public DataTable GetTable(string tableName)
		{
			DataAdapter adapter = new DataAdapter(this.Command);
			DataTable table = new DataTable(tableName);

			try
			{
				// Rows are added to the new table named tableName. That table does not belong to
				// any DataSet.
				adapter.Fill(table);
			}
			catch (Exception ex)
			{
				this.HandleDataException("Error al ejecutar la instrucción; ", ex);
			}

			return table;
		}

		/// <summary>
		/// Fills a <see cref="DataTable">table</see>.
		/// </summary>
		/// <param name="table">The <see cref="DataTable"/> object.</param>
		public void Fill(DataTable table)
		{
			DataAdapter adapter = new DataAdapter(this.Command);

			try
			{
				// Rows are appended to the table the caller passes in, so data already in it is
				// kept. A null table fails here and is reported through HandleDataException.
				adapter.Fill(table);
			}
			catch (Exception ex)
			{
				this.HandleDataException("Error al ejecutar la instrucción; ", ex);
			}
		}

		/// <summary>
		/// Fills a <see cref="DataSet">data set</see>.
		/// </summary>
		/// <param name="dataSet">The <see cref="DataSet"/> object.</param>
		/// <param name="tableName">The name of the table.</param>
		public void Fill(DataSet dataSet, string tableName)
		{
			DataAdapter adapter = new DataAdapter(this.Command);
			
			try
			{
				// If tableName does not yet exist in the dataset, the adapter creates it.
				// Otherwise rows are added to the existing table.
				adapter.Fill(dataSet, tableName);
			}
			catch (Exception ex)
			{
				this.HandleDataException("Error al ejecutar la instrucción; ", ex);
			}
		}

		/// <summary>
		/// Gets <see cref="ServerOperation.GetReader()">data reader</see> object using <i>Default</i> behavior.
		/// </summary>
		/// <returns>A <see cref="ServerOperation.GetReader()">data reader</see> object.</returns>
		public IDataReader GetReader()
		{
			return this.GetReader(CommandBehavior.Default);
		}

		/// <summary>
		/// Gets <see cref="ServerOperation.GetReader()">data reader</see> object using <i>CommandBehavior.Default</i> behavior.
		/// </summary>
		/// <param name="behavior">One of the <see cref="CommandBehavior">CommandBehavior</see> values.</param>
		/// <returns>A <see cref="ServerOperation.GetReader()">data reader</see> object.</returns>
		public IDataReader GetReader(CommandBehavior behavior)
		{
			IDataReader value = null;

			try
			{
				// The reader keeps the connection busy until it is closed. With
				// CommandBehavior.CloseConnection, closing the reader also closes the connection.
				value = this.Command.ExecuteReader(behavior);
			}
			catch (Exception ex)
			{
				this.HandleDataException("Error al ejecutar la instrucción; ", ex);
			}
			
			return value;
		}

		/// <summary>
		/// Get the first column of the first record returned by a query.
		/// </summary>
		/// <returns>Boolean, Byte, Char, DateTime, Decimal, Double, Int16, Int32, Int64, String, null or empty value</returns>
		public object GetScalar()
		{
			object value = null;
			
			try
			{
				// This returns null when the query yields no rows. It returns DBNull when the
				// first column of the first row is SQL NULL, and callers must tell the two cases
				// apart.
				value = this.Command.ExecuteScalar();
			}
			catch (Exception ex)
			{
				this.HandleDataException("Error al ejecutar la instrucción; ", ex);
			}
			
			return value;
		}

		#endregion
	}
}
