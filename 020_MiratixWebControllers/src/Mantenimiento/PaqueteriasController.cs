/*
 * Publishes parcel carriers under api/mantenimiento/paqueterias through the actions inherited from
 * HierarchyController, backed by a PaqueteriaFacade.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/paqueterias")]
	public class PaqueteriasController : HierarchyController<PaqueteriaFacade, PaqueteriaService, PaqueteriaInfo>
	{
		#region Constructors

		public PaqueteriasController()
			: base(new PaqueteriaFacade())
		{
		}

		#endregion
	}
}
