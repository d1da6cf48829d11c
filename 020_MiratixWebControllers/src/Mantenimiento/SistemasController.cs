/*
 * Publishes systems under api/mantenimiento/sistemas, using only the actions CatalogController
 * provides over a SistemaFacade.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/sistemas")]
	public class SistemasController : CatalogController<SistemaFacade, SistemaService, SistemaInfo>
	{
		#region Constructors

		public SistemasController()
			: base(new SistemaFacade())
		{
		}

		#endregion
	}
}
