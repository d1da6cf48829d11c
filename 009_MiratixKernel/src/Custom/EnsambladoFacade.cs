/*
 * Facade over EnsambladoService that adds LoadList, which returns the registered assemblies as a
 * DataTable using a connection opened and closed per call; the other catalog operations come from
 * CatalogFacade.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.Custom
{
	public class EnsambladoFacade : CatalogFacade<EnsambladoInfo, EnsambladoService>
	{


		/// <summary>
		/// Obtiene la lista de ensamblados
		/// </summary>
		/// <param name="sessionID">ID de la sesión</param>
		/// <returns>DataTable</returns>
		public DataTable LoadList(Guid sessionID)
		{
			this.ValidateSession(sessionID);
			DataTable table = null;

			try
			{
				Connection = DataServices.OpenConnection();
				// Read-only call, so the service gets the connection without a transaction.
				EnsambladoService service = new EnsambladoService(sessionID, Connection);
				table = service.LoadList();
			}
			catch (Exception innerEx)
			{
				HandlException(innerEx);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return table;
		}
		#region Constructors

		/// <summary>
		/// The base receives a service with an empty session ID and no connection.
		/// </summary>
		public EnsambladoFacade()
			: base(new EnsambladoService())
		{ }

		#endregion
	}
}
