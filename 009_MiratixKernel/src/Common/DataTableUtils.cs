using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Reflection;
using System.Xml;
using Miratix.Kernel.Business;
using Miratix.Data;
using Newtonsoft.Json;
using System.Data.Common;

namespace Miratix.Kernel.Common
{
	public static class DataTableUtils
	{
		#region Constructors


		#endregion

		#region Xml

		/// <summary>
		/// Construye una tabla a partir de una colección de nodes XML.
		/// </summary>
		/// <param name="nodes">Colección de nodos XML</param>
		/// <returns>Devuelve una tabla basada en la colección de nodos XML</returns>
		public static DataTable FromXml(XmlNodeList nodes)
		{
			return new DataTable();
		}

		#endregion

		#region List

        /// <summary>
        /// Convierte un DataTable en una lista de objetos.
        /// </summary>
        /// <typeparam name="T">Tipo de objetos en la lista</typeparam>
        /// <param name="table">DataTable</param>
        /// <returns>Lista de objetos</returns>
        public static List<T> ToList<T>(this DataTable table)
		{
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.NullValueHandling = NullValueHandling.Ignore;

            string rows = JsonConvert.SerializeObject(table, settings);
            List<T> list = JsonConvert.DeserializeObject<List<T>>(rows, settings);

            if (typeof(IChangeTracking).IsAssignableFrom(typeof(T)))
            {
                int index = 0;
                list.ForEach(item => { 
                    index++; 
                    ((IChangeTracking)item)._clientID = index; 
                });
            }
            return list;
		}

        /// <summary>
        /// Convierte una lista de objetos en un Datatable.
        /// </summary>
        /// <typeparam name="T">Tipo de objetos en la lista</typeparam>
        /// <param name="list">Lista de objetos</param>
        /// <returns>DataTable</returns>
        public static DataTable FromList<T>(List<T> list)
		{
			// The list goes through JSON, so columns follow the serialised property names.
			string rows = JsonConvert.SerializeObject(list);
			DataTable table = JsonConvert.DeserializeObject<DataTable>(rows);
			// Accepting changes marks every row Unchanged, which SetAdded and SetModified require
			// before they can change the state.
			table.AcceptChanges();

			if (typeof(IChangeTracking).IsAssignableFrom(typeof(T)))
			{
				DataView view = new DataView(table);

				foreach (DataRowView item in view)
				{
					if (item["State"] != DBNull.Value)
					{
						string state = item["State"].ToString();

						if (state == "ADDED")
							item.Row.SetAdded();
						else if (state == "MODIFIED")
							item.Row.SetModified();
						else if (state == "DELETED")
							item.Row.Delete();
					}
					else
					{
						// Rows without a State get ID 0 and are treated as new.
						item.Row.SetAdded();
						item.Row["ID"] = 0;
					}
				}
			}

			return table;
		}

		/// <summary>
		/// Copies each column of table by name from rowValue into row, replacing DBNull with the
		/// column's default value. rowValue must have every column of table.
		/// </summary>
		public static void CloneRow(DataTable table, DataRow rowValue, ref DataRow row)
		{
			foreach (DataColumn column in table.Columns)
			{
				row[column.ColumnName] = (rowValue[column.ColumnName] == DBNull.Value ? column.DefaultValue : rowValue[column.ColumnName]);
			}
		}

		#endregion

	}

	/// <summary>
	/// A StringWriter that reports the given encoding instead of its own, for example so that an
	/// XML declaration states that encoding.
	/// </summary>
	public class StringWriterWithEncoding : System.IO.StringWriter
	{
		private System.Text.Encoding _encoding;

		public StringWriterWithEncoding(System.Text.StringBuilder sb, System.Text.Encoding encoding):base(sb)
		{
			_encoding = encoding;
		}

		public override System.Text.Encoding Encoding
		{
			get
			{
				return _encoding;
			}
		}

    }
}
