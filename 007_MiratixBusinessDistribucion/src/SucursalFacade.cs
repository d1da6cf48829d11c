/*
 * Catalog facade for SucursalInfo over SucursalService, offering only inherited operations.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
	public class SucursalFacade : CatalogFacade<SucursalInfo, SucursalService>
	{
		#region Constructors

		public SucursalFacade() : base(new SucursalService()) { }

		#endregion
	}
}
