/*
 * Serves the mail-sender catalog under the notification route, backed by a new RemitenteMailFacade
 * and adding no actions of its own.
 */
using Miratix.Kernel.General;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.General
{
	[Route("api/kernel/notification/remitentes-mail")]
	public class RemitentesMailController : CatalogController<RemitenteMailFacade, RemitenteMailService, RemitenteMailInfo>
	{
		public RemitentesMailController()
			: base(new RemitenteMailFacade())
		{ }
	}
}
