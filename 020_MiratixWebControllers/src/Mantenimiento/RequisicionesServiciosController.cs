/*
 * Publishes service requisitions under api/mantenimiento/requisiciones-servicios. Every action is
 * inherited from DocumentController, typed by RequisicionServicioInfo and
 * RequisicionServicioDetail and run through a RequisicionServicioFacade.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/requisiciones-servicios")]
	public class RequisicionesServiciosController : DocumentController<RequisicionServicioInfo, RequisicionServicioDetail, RequisicionServicioService, RequisicionServicioFacade>
	{
		#region Constructors

		public RequisicionesServiciosController()
			: base(new RequisicionServicioFacade())
		{
		}

		#endregion
	}
}
