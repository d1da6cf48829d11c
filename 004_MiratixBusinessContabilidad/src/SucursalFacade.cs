/*
 * Exposes the branch catalog through the generic catalog facade, backed by a SucursalService.
 */
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;


namespace Miratix.Business.Contabilidad
{
	public class SucursalFacade : CatalogFacade<SucursalInfo, SucursalService>
	{
		public SucursalFacade()
			: base(new SucursalService()) { }
	}
}
