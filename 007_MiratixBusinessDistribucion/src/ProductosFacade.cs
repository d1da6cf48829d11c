/*
 * Catalog facade for ProductosInfo that adds ArticuloAsignadoCheck. The check opens a connection,
 * returns the ProductosService's boolean answer for IdArticuloStock and closes the connection in
 * finally. The result starts as false, so a failure handled by HandlException reads as false.
 */
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Security;
using System;
using Miratix.Kernel;

namespace Miratix.Business.Distribucion
{
	public class ProductosFacade : CatalogFacade<ProductosInfo, ProductosService>
	{
		#region Constructors

		public ProductosFacade() : base(new ProductosService()) { }

		#endregion

		public bool ArticuloAsignadoCheck(Guid SessionID, int IdArticuloStock)
		{
			ValidateSession(SessionID);
			bool assigned = false;
			try
			{
				Connection = DataServices.OpenConnection();

				Service = new ProductosService(SessionID, Connection);

				assigned = Service.ArticuloAsignadoCheck(IdArticuloStock);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}
			return assigned;
		}
	}
}
