/*
 * Publishes refrigerators under api/mantenimiento/refrigeradores, relying entirely on
 * CatalogController's actions backed by a RefrigeradorFacade.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/refrigeradores")]
	public class RefrigeradoresController : CatalogController<RefrigeradorFacade, RefrigeradorService, RefrigeradorInfo>
	{
		#region Constructors

		public RefrigeradoresController()
			: base(new RefrigeradorFacade())
		{
		}

		#endregion
	}
}
