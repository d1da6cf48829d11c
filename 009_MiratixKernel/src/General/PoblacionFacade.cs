/*
 * Adds to the inherited catalog operations a session-checked list of populated places for one
 * municipality id, read on a connection opened and closed within the call.
 */
using System;
using System.Data;

using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Geolocation;

namespace Miratix.Kernel.General
{
	public class PoblacionFacade: CatalogFacade<PoblacionInfo, PoblacionService>
	{
		public PoblacionFacade(): base(new PoblacionService()) {}

		public DataTable LoadList(Guid sessionID, int idMunicipio)
		{
			ValidateSession(sessionID);
			DataTable table = null;
			try
			{
				Connection = DataServices.OpenConnection();

				// Service is replaced with one bound to the new connection, and no transaction is
				// begun.
				Service = new PoblacionService(sessionID, Connection);
				table = Service.LoadList(idMunicipio);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return table;
		}
    }
}
