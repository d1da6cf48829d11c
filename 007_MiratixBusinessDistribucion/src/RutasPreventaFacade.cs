/*
 * Extends the catalog facade for RutasPreventaInfo with several calls: listing a route's cells,
 * adding or removing one idRutaPreventa/idCelula pair, GenerarCatalogos for a route, date and
 * TipoPDA, and a table load filtered by idSucursal. Reads run on a connection without a
 * transaction. AddMembers and RemoveMember wrap the service call in a transaction that commits
 * only when the call returns. Most methods replace the inherited Service property with a service
 * bound to the new connection. GenerarCatalogos uses a local service instead, so Service keeps its
 * previous value.
 */
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Security;
using System;
using Miratix.Kernel;
using System.Data;

namespace Miratix.Business.Distribucion
{
	public class RutasPreventaFacade : CatalogFacade<RutasPreventaInfo, RutasPreventaService>
	{
		#region Constructors

		public RutasPreventaFacade() : base(new RutasPreventaService()) { }

		#endregion

		//Células
		public DataTable LoadCelulasList(Guid sessionID, int idRutaPreventa)
		{
			ValidateSession(sessionID);
			// Empty rather than null on a handled failure, unlike GenerarCatalogos and LoadList.
			DataTable data = new DataTable();

			try
			{
				Connection = DataServices.OpenConnection();

				Service = new RutasPreventaService(sessionID, Connection);
				data = Service.LoadCelulasList(idRutaPreventa);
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

		public void AddMembers(Guid sessionID, int idRutaPreventa, int idCelula)
		{
			ValidateSession(sessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				try
				{
					// Starting the transaction before building the service lets the service join
					// it; a failure then skips Commit and reaches Rollback in the inner catch.
					Transaction = Connection.BeginTransaction();

					Service = new RutasPreventaService(sessionID, Connection, Transaction);
					Service.AddMembers(idRutaPreventa, idCelula);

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

		public void RemoveMember(Guid sessionID, int idRutaPreventa, int idCelula)
		{
			ValidateSession(sessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				try
				{
					Transaction = Connection.BeginTransaction();

					Service = new RutasPreventaService(sessionID, Connection, Transaction);
					Service.RemoveMember(idRutaPreventa, idCelula);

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

		/// <summary>
		/// TipoPDA, idRuta and fecha go to the service unchanged. This method only manages the
		/// connection, and it returns null on a handled failure.
		/// </summary>
		public CatalogosCargaCollection GenerarCatalogos(Guid SessionID, int idRuta, DateTime fecha, TipoPDA tipoPDA)
		{
			ValidateSession(SessionID);
			CatalogosCargaCollection info = null;
			try
			{
				Connection = DataServices.OpenConnection();

				RutasPreventaService service = new RutasPreventaService(SessionID, Connection);
				info = service.GenerarCatalogos(idRuta, fecha, tipoPDA);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}
			return info;
		}
		public DataTable LoadList(Guid sessionID, int idSucursal)
		{
			ValidateSession(sessionID);
			DataTable data = null;

			try
			{
				Connection = DataServices.OpenConnection();

				Service = new RutasPreventaService(sessionID, Connection);
				data = Service.LoadList(idSucursal);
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
	}
}
