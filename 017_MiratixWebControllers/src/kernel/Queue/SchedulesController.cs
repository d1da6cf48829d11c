/*
 * Serves the queue schedule catalog at api/kernel/queue/schedules, backed by a new ScheduleFacade
 * and using only inherited catalog actions.
 */
using Miratix.Kernel.Queue;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.kernel.Queue
{
	[Route("api/kernel/queue/schedules")]
	public class SchedulesController : CatalogController<ScheduleFacade, ScheduleService, ScheduleInfo>
	{
		public SchedulesController()
			: base(new ScheduleFacade())
		{ }
	}
}
