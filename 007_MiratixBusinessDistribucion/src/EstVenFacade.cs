/*
 * Hierarchy facade for EstVenInfo that adds LoadListTipos, a table load for an idSucursal.
 * LoadListTipos validates the session, opens a connection, replaces the inherited Service with one
 * bound to that connection and closes it in finally. It returns null if the load failed and
 * HandlException returned.
 */
using System;
using System.Data;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Microsoft.SqlServer.Types;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;

namespace Miratix.Business.Distribucion
{
	public class EstVenFacade : HierarchyFacade<EstVenInfo, EstVenService>
	{
		#region Constructors

		public EstVenFacade() : base(new EstVenService()) { }

		#endregion
		
		public DataTable LoadListTipos(Guid sessionID, int idSucursal)
		{
			ValidateSession(sessionID);
			DataTable data = null;

			try
			{
				Connection = DataServices.OpenConnection();

				Service = new EstVenService(sessionID, Connection);
				data = Service.LoadListTipos(idSucursal);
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
