/*
 * Publishes refrigerator groups under api/mantenimiento/refrigeradores-grupos. All actions are
 * inherited from CatalogController, and the business types are named GrupoRefrigeradores rather
 * than following the route's word order.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/refrigeradores-grupos")]
	public class RefrigeradoresGruposController : CatalogController<GrupoRefrigeradoresFacade, GrupoRefrigeradoresService, GrupoRefrigeradoresInfo>
	{
		#region Constructors

		public RefrigeradoresGruposController()
			: base(new GrupoRefrigeradoresFacade())
		{
		}

		#endregion
	}
}
