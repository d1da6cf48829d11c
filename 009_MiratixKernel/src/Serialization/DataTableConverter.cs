using System;
using System.Data;
using Newtonsoft.Json;
using Miratix.Kernel.Security;

namespace Miratix.Kernel.Serialization
{
	/// <summary>
	/// Json.NET conversion is not supported. Only the static Validate helpers are used.
	/// </summary>
	public class DataTableConverter : JsonConverter
	{
		
		public override Boolean CanConvert(Type objectType)
		{
			return typeof(DataTable).IsAssignableFrom(objectType);
		}

		public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Prepares a client table for saving. It shifts dates to the session's time zone, then
		/// sets row states from the client flags.
		/// </summary>
		public static void Validate(DataTable table, Guid sessionID, Boolean checkChanges)
		{
            SessionInfo session = Server.Sessions[sessionID];

            // Correct DateTime timezone
            foreach (DataColumn column in table.Columns)
            {
                if (column.DataType == typeof(DateTime))
                {
                    foreach (DataRow row in table.Rows)
                    {
                        if (row[column.ColumnName] != DBNull.Value)
                            row[column.ColumnName] = ((DateTime)row[column.ColumnName]).AddMinutes(session.TimezoneOffset);
                    }
                }
            }

            // Run after the shift so that the shift itself does not count as a change. Every row
            // is Unchanged from here on, and the row states below come only from the flags.
            table.AcceptChanges();

			// Mark unchanged rows as modified, to force updates on rows that does not have original change marks (for example debug databases restored in production)
			if (!checkChanges)
			{
				foreach (DataRow row in table.Rows)
				{ 
					row.SetModified();
				}
			}

			// Process '_destroy' column right now before validating dependent code try to find original records on an unchanged table 
			if (table.Columns.Contains("_destroy"))
			{
				// CurrentRows leaves out deleted rows, so the _modified and _added passes below
				// never touch rows deleted here.
				DataView view = new DataView(table, String.Empty, String.Empty, DataViewRowState.CurrentRows);
				foreach (DataRowView row in view)
				{
					if (row["_destroy"] != DBNull.Value && (Boolean)row["_destroy"])
					{ 
						row.Delete();
					}
				}
			}

			if (checkChanges)
			{
				// Establece las filas como modificadas para que los metodos ORMapping.Doo() se ejecuten
				if (table.Columns.Contains("_modified"))
				{
					DataView view = new DataView(table, String.Empty, String.Empty, DataViewRowState.CurrentRows);
					foreach (DataRowView row in view)
					{
						if (row["_modified"] != DBNull.Value && (Boolean)row["_modified"])
						{ 
							row.Row.SetModified();
						}
					}
				}

				// Establece las filas como insertadas para que los metodos ORMapping.Doo() se ejecuten
				if (table.Columns.Contains("_added"))
				{
					DataView view = new DataView(table, String.Empty, String.Empty, DataViewRowState.CurrentRows);
					foreach (DataRowView row in view)
					{
						if (row["_added"] != DBNull.Value && (Boolean)row["_added"])
						{ 
							if (row.Row.RowState == DataRowState.Modified)
								row.Row.AcceptChanges();
							row.Row.SetAdded();
						}
					}
				}
			}

		}

		/// <summary>
		/// With checkChanges false, every row is marked modified and the _modified and _added flags
		/// are ignored.
		/// </summary>
		public static void Validate(DataTable table, Guid sessionID)
		{
			Validate(table, sessionID, false);
		}

	}
}
