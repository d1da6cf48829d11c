/*
 * Publishes service orders under api/mantenimiento/ordenes-servicios. All actions come from
 * DocumentController and are typed by OrdenServicioInfo and OrdenServicioDetail, running through
 * an OrdenServicioFacade.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/ordenes-servicios")]
	public class OrdenesServiciosController : DocumentController<OrdenServicioInfo, OrdenServicioDetail, OrdenServicioService, OrdenServicioFacade>
	{
		#region Constructors

		public OrdenesServiciosController()
			: base(new OrdenServicioFacade())
		{
		}

		#endregion
	}
}
