/*
 * Publishes service requisitions under api/mantenimiento/servicios-requisiciones-tit. Every action
 * comes from DocumentController, typed by ServicioRequisicionInfo and ServicioRequisicionDetail
 * over a ServicioRequisicionFacade.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/servicios-requisiciones-tit")]
	public class ServiciosRequisicionesTitController : DocumentController<ServicioRequisicionInfo, ServicioRequisicionDetail, ServicioRequisicionService, ServicioRequisicionFacade>
	{
		#region Constructors

		public ServiciosRequisicionesTitController()
			: base(new ServicioRequisicionFacade())
		{
		}

		#endregion
	}
}
