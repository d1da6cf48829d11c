/*
 * Same shape as RutasPreventaFacade, for RutasRepartoInfo: it lists a route's cells and adds or
 * removes one idRutaReparto/idCelula pair per call. It also adds RutasPendientesConteo, which
 * returns RutaConteoItem entries for an idSucursal and date. Each call validates the session,
 * opens a connection held in the inherited Connection, replaces the inherited Service with a
 * RutasRepartoService bound to it and closes the connection in finally. Membership changes run in
 * a transaction that commits after the service returns; on failure the inner catch calls
 * HandlException and then rolls back.
 */
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Security;
using System;
using Miratix.Kernel;
using System.Data;
using System.Collections.Generic;

namespace Miratix.Business.Distribucion
{
	public class RutasRepartoFacade : CatalogFacade<RutasRepartoInfo, RutasRepartoService>
	{
		#region Constructors

		public RutasRepartoFacade() : base(new RutasRepartoService()) { }

		#endregion

		//Células
		public DataTable LoadCelulasList(Guid sessionID, int idRutaReparto)
		{
			ValidateSession(sessionID);
			// Empty table rather than null if the load fails and HandlException returns.
			DataTable data = new DataTable();

			try
			{
				Connection = DataServices.OpenConnection();

				Service = new RutasRepartoService(sessionID, Connection);
				data = Service.LoadCelulasList(idRutaReparto);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}
			return data;
		}

		public void AddMembers(Guid sessionID, int idRutaReparto, int idCelula)
		{
			ValidateSession(sessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				try
				{
					Transaction = Connection.BeginTransaction();

					Service = new RutasRepartoService(sessionID, Connection, Transaction);
					Service.AddMembers(idRutaReparto, idCelula);

					Transaction.Commit();
				}
				catch (Exception ex)
				{
					HandlException(ex);
					Transaction.Rollback();
				}
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}
		}

		public void RemoveMember(Guid sessionID, int idRutaReparto, int idCelula)
		{
			ValidateSession(sessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				try
				{
					Transaction = Connection.BeginTransaction();

					Service = new RutasRepartoService(sessionID, Connection, Transaction);
					Service.RemoveMember(idRutaReparto, idCelula);

					Transaction.Commit();
				}
				catch (Exception ex)
				{
					HandlException(ex);
					Transaction.Rollback();
				}
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}
		}

		//Conteo
		public List<RutaConteoItem> RutasPendientesConteo(Guid sessinoID, int idSucursal, DateTime fecha)
		{
			ValidateSession(sessinoID);
			// Starts as an empty list, so a handled failure gives zero items rather than null.
			List<RutaConteoItem> result = new List<RutaConteoItem>();

			try
			{
				Connection = DataServices.OpenConnection();

				Service = new RutasRepartoService(sessinoID, Connection);
				result = Service.RutasPendientesConteo(idSucursal, fecha);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}
			return result;
		}
	}
}
