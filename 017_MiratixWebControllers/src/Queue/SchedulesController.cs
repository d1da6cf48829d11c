/*
 * Serves schedule requests at api/kernel/queue/schedules; its endpoints come from the
 * CatalogController base.
 */
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Queue;
using Miratix.Web.Controllers.Kernel;

namespace Miratix.Web.Controllers.Queue
{
	[Route("api/kernel/queue/schedules")]
	public class SchedulesController : CatalogController<ScheduleFacade, ScheduleService, ScheduleInfo>
	{
		/// <summary>
		/// Each controller instance builds its own new facade.
		/// </summary>
		public SchedulesController() : base(new ScheduleFacade())
        {
        }
	}
}
