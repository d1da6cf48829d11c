/*
 * Publishes spare parts under api/mantenimiento/refacciones, with every action inherited from
 * CatalogController over a RefaccionFacade.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/refacciones")]
	public class RefaccionesController : CatalogController<RefaccionFacade, RefaccionService, RefaccionInfo>
	{
		#region Constructors

		public RefaccionesController()
			: base(new RefaccionFacade())
		{
		}

		#endregion
	}
}
