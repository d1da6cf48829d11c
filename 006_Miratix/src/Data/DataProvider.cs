#region Using Directives

using System.Data.OleDb;

#endregion

namespace Miratix.Data
{
	/// <summary>
	/// Data Provider.
	/// </summary>
	public enum DataProvider
	{
		/// <summary>
		/// SQL Server <see cref="System.Data.SqlClient">Managed Provider</see>.
		/// </summary>
		Sql,
		/// <summary>
		/// Oracle <see cref="System.Data.OracleClient">Data Provider</see>.
		/// </summary>
		Oracle,
		/// <summary>
		/// OleDb <see cref="System.Data.OleDb">Managed Provider</see>.
		/// </summary>
		OleDb,
		/// <summary>
		/// Odbc <see cref="System.Data.Odbc">Odbc Data Provider</see>.
		/// </summary>
		Odbc
	}
}
