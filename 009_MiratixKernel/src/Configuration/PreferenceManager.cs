/*
 * Reads and saves per-user preferences, identified by user ID, path and key, through database
 * calls. A static dictionary is shared by all callers in the process. GetPreference answers from
 * that dictionary when the composed key is present and otherwise queries the database.
 * SavePreference drops the matching entry before writing.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Miratix.Data;

namespace Miratix.Kernel.Configuration
{
	public abstract class PreferenceManager
	{
		#region Declarations

		/// <summary>
		/// Created on first use by either method.
		/// </summary>
		protected static Dictionary<string, string> Cache;

		#endregion

		#region Static methods

		public static string GetPreference(int idUsuario, string path, string parameterName)
		{
			string preference = string.Empty;

			if (Cache == null) Cache = new Dictionary<string, string>();

			// Example: user 7, path "Grid/Orders" and key "Cols" give "7_Grid/Orders/Cols";
			// SavePreference builds the same string, so its removal hits the same entry.
			string key = idUsuario.ToString() + "_" + path + "/" + parameterName;

			if (Cache.ContainsKey(key))
				preference = Cache[key];
			else
			{
				IDbConnection connection = null;
				try
				{
					connection = DataServices.OpenConnection();
					FunctionSQL function = new FunctionSQL("dbo", "fxPreferenciaSEL", connection);
					function.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
					function.Parameters.Add("@Path", DbType.String).Value = path;
					function.Parameters.Add("@Key", DbType.String).Value = parameterName;
					// The direct cast throws on a non-string result; that failure, and any other,
					// is caught below and reported as an empty string rather than an exception.
					preference = (string)function.GetScalar();
				}
				catch (Exception)
				{
					preference = string.Empty;
				}
				finally
				{
					DataServices.CloseConnection(connection);
				}
			}

			return preference;
		}

		public static void SavePreference(int idUsuario, string path, string parameterName, string value)
		{
			IDbConnection connection = null;
			try
			{
				if (Cache == null) Cache = new Dictionary<string, string>();

				string key = idUsuario.ToString() + "_" + path + "/" + parameterName;

				// Dropping the entry first means a later GetPreference for this key goes to the
				// database.
				if (Cache.ContainsKey(key)) Cache.Remove(key);

				connection = DataServices.OpenConnection();
				StoredProcedure sp = new StoredProcedure("dbo", "PreferenciaUPD", connection);
				sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
				sp.Parameters.Add("@Path", DbType.String).Value = path;
				sp.Parameters.Add("@Key", DbType.String).Value = parameterName;
				sp.Parameters.Add("@Value", DbType.String).Value = value;
				sp.Execute();

			}
			catch (Exception ex)
			{
				// The message includes path and key but not the user ID; the original error stays
				// as InnerException.
				throw new Exception("Error al guardar la preferencia: " + path + "/" + parameterName, ex);
			}
			finally
			{
				DataServices.CloseConnection(connection);
			}
		}

		#endregion
	}
}
