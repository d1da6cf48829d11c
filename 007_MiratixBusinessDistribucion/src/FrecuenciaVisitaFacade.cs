/*
 * Catalog facade for FrecuenciaVisitaInfo over FrecuenciaVisitaService, offering only the
 * inherited catalog operations.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
	public class FrecuenciaVisitaFacade : CatalogFacade<FrecuenciaVisitaInfo, FrecuenciaVisitaService>
	{
		#region Constructors

		public FrecuenciaVisitaFacade() : base(new FrecuenciaVisitaService()) { }

		#endregion
	}
}
