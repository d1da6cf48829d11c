/*
 * Adds two things to the inherited catalog operations for GamaInfo. One is a table load filtered
 * by idSucursal. The other is handling of the products tied to a gama: listing them, and adding or
 * removing one idGama/idProducto pair per call. Each method validates the session, opens a
 * connection into the inherited Connection and replaces the inherited Service with a GamaService
 * bound to it. The connection is closed in finally. AddMembers and RemoveMember run the service
 * call in a transaction that commits only after the call returns. Their inner catch calls
 * HandlException and then Rollback, and the outer catch handles errors from opening the connection
 * or the transaction.
 */
using Miratix.Kernel.Business;
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Security;

namespace Miratix.Business.Distribucion
{
	public class GamaFacade : CatalogFacade<GamaInfo, GamaService>
	{
		#region Constructors

		public GamaFacade() : base(new GamaService()) { }

		#endregion

		public DataTable LoadList(Guid sessionID, int idSucursal)
		{
			ValidateSession(sessionID);
			DataTable data = null;

			try
			{
				Connection = DataServices.OpenConnection();

				Service = new GamaService(sessionID, Connection);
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

		//Productos
		public DataTable LoadProductosList(Guid sessionID, int idGama)
		{
			ValidateSession(sessionID);
			// Starts empty, so a handled failure returns no rows rather than the null that
			// LoadList returns.
			DataTable data = new DataTable();

			try
			{
				Connection = DataServices.OpenConnection();

				Service = new GamaService(sessionID, Connection);
				data = Service.LoadProductosList(idGama);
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

		public void AddMembers(Guid sessionID, int idGama, int idProducto)
		{
			ValidateSession(sessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				try
				{
					Transaction = Connection.BeginTransaction();

					// Both the service and the inherited Transaction are bound to the same
					// connection, so Commit covers the service's work.
					Service = new GamaService(sessionID, Connection, Transaction);
					Service.AddMembers(idGama, idProducto);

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

		public void RemoveMember(Guid sessionID, int idGama, int idProducto)
		{
			ValidateSession(sessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				try
				{
					Transaction = Connection.BeginTransaction();

					Service = new GamaService(sessionID, Connection, Transaction);
					Service.RemoveMember(idGama, idProducto);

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
	}
}
