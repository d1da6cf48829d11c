/*
 * Validates the session, then opens a connection, binds a new HorarioService to it and reads the
 * schedule list. The finally block closes the connection on success and on failure alike.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Data;

namespace Miratix.Business.RH
{
	public class HorarioFacade : CatalogFacade<HorarioInfo, HorarioService>
	{
		public DataTable LoadList(Guid sessionID)
		{
			base.ValidateSession(sessionID);
			DataTable result = null;
			try
			{
				Connection = DataServices.OpenConnection();
				Service = new HorarioService(sessionID, Connection);
				result = Service.LoadList();
			}
			catch (Exception e)
			{
			// On failure result stays null, so null is returned if this handler does not throw.
			base.HandlException(e);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}
			return result;
		}

		public HorarioFacade() : base(new HorarioService())
		{
		}
	}
}
