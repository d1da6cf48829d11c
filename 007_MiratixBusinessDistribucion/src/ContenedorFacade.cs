/*
 * Catalog facade for ContenedorInfo over ContenedorService, offering only inherited operations.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
	public class ContenedorFacade : CatalogFacade<ContenedorInfo, ContenedorService>
	{
		#region Constructors

		public ContenedorFacade() : base(new ContenedorService()) { }

		#endregion
	}
}
