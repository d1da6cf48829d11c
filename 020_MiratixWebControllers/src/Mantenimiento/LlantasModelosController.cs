/*
 * Publishes tire models under api/mantenimiento/llantas-modelos, with every action inherited from
 * CatalogController and backed by a LlantaModeloFacade.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/llantas-modelos")]
	public class LlantasModelosController : CatalogController<LlantaModeloFacade, LlantaModeloService, LlantaModeloInfo>
	{
		#region Constructors

		public LlantasModelosController()
			: base(new LlantaModeloFacade())
		{
		}

		#endregion
	}
}
