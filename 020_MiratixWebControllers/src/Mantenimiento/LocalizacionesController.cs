/*
 * Publishes locations under api/mantenimiento/localizaciones through the actions inherited from
 * HierarchyController rather than CatalogController, backed by a LocalizacionFacade.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/localizaciones")]
	public class LocalizacionesController : HierarchyController<LocalizacionFacade, LocalizacionService, LocalizacionInfo>
	{
		#region Constructors

		public LocalizacionesController()
			: base(new LocalizacionFacade())
		{
		}

		#endregion
	}
}
