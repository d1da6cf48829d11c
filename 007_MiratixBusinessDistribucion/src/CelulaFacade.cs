/*
 * Adds three calls to the inherited catalog operations for CelulaInfo: a table load filtered by
 * idSucursal, AreaFromFile, which hands a CelulaArea to the service, and GetAreaKml, which returns
 * a FileLink for one cell. Each call validates the session, opens a connection into the inherited
 * Connection property, builds a CelulaService on it and closes the connection in finally, sending
 * any error to HandlException. Only AreaFromFile opens a transaction. It commits after the service
 * returns, or rolls back and rethrows so the outer catch handles the error.
 */
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using System;
using System.Data;

namespace Miratix.Business.Distribucion
{
	public class CelulaFacade : CatalogFacade<CelulaInfo, CelulaService>
	{
		#region Constructors

		public CelulaFacade() : base(new CelulaService()) { }

		#endregion

		public DataTable LoadList(Guid sessionID, int idSucursal)
		{
			ValidateSession(sessionID);
			DataTable data = null;

			try
			{
				Connection = DataServices.OpenConnection();

				Service = new CelulaService(sessionID, Connection);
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
			// Still null if the load failed and HandlException returned without throwing.
			return data;
		}

		public void AreaFromFile(Guid sessionID, CelulaArea info)
		{
			ValidateSession(sessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				try
				{
					Transaction = Connection.BeginTransaction();

					CelulaService service = new CelulaService(sessionID, Connection, Transaction);
					service.AreaFromFile(info);

					Transaction.Commit();
				}
				catch (Exception ex)
				{
					Transaction.Rollback();
					throw ex;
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

		public FileLink GetAreaKml(Guid sessionID, int IdCelula)
		{
			ValidateSession(sessionID);

			FileLink info = null;
			try
			{
				Connection = DataServices.OpenConnection();

				CelulaService service = new CelulaService(sessionID, Connection);
				info = service.GetAreaKml(IdCelula);
				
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

	}
}
