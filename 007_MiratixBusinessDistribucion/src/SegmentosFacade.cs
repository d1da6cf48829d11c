/*
 * Catalog facade for SegmentosInfo over SegmentosService, offering only inherited operations.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
	public class SegmentosFacade : CatalogFacade<SegmentosInfo, SegmentosService>
	{
		#region Constructors

		public SegmentosFacade() : base(new SegmentosService()) { }

		#endregion
	}
}
