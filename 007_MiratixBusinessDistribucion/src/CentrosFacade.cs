/*
 * Catalog facade for CentrosInfo that adds nothing to the inherited operations.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
	public class CentrosFacade : CatalogFacade<CentrosInfo, CentrosService>
	{
		#region Constructors

		public CentrosFacade() : base(new CentrosService()) { }

		#endregion
	}
}
