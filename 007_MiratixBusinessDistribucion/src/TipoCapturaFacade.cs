/*
 * Catalog facade for TipoCapturaInfo over TipoCapturaService, offering only inherited operations.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
	public class TipoCapturaFacade : CatalogFacade<TipoCapturaInfo, TipoCapturaService>
	{
		#region Constructors

		public TipoCapturaFacade() : base(new TipoCapturaService()) { }

		#endregion
	}
}
