/*
 * Extends the broadcast catalog with propage-event, which passes an integer identity to
 * Broadcast.PropageAction and sends any exception to HandleException.
 */
using Miratix.Business.Notification;
using Miratix.Kernel.Notification;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;

namespace Miratix.Web.Controllers.Notification
{
	[Route("api/notification/broadcasts")]
	public class BroadcastsController : CatalogController<BroadcastFacade, BroadcastService, BroadcastInfo>
	{
		public BroadcastsController()
			: base(new BroadcastFacade())
		{ }

		[HttpGet]
		[Route("propage-event")]
		public void PropageEvent(int identity)
		{
			try
			{
				Broadcast.PropageAction(identity);
			}
			catch (Exception e)
			{
				HandleException(e);
			}
		}

	}
}
