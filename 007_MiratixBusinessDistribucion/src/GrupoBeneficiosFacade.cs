/*
 * Catalog facade for GrupoBeneficiosInfo that adds LoadList for an idSucursal. LoadList binds a
 * new GrupoBeneficiosService to a freshly opened connection and closes that connection in finally.
 * The table is null if the load failed and HandlException returned.
 */
using Miratix.Kernel.Business;
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Security;

namespace Miratix.Business.Distribucion
{
	public class GrupoBeneficiosFacade : CatalogFacade<GrupoBeneficiosInfo, GrupoBeneficiosService>
	{
		#region Constructors

		public GrupoBeneficiosFacade() : base(new GrupoBeneficiosService()) { }

		#endregion

		public DataTable LoadList(Guid sessionID, int idSucursal)
		{
			ValidateSession(sessionID);
			DataTable data = null;

			try
			{
				Connection = DataServices.OpenConnection();

				Service = new GrupoBeneficiosService(sessionID, Connection);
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
