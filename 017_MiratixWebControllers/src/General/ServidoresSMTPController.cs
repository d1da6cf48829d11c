/*
 * Serves the SMTP server catalog under the notification route, naming the info type by its full
 * Miratix.Kernel.General path and adding no actions.
 */
using Miratix.Kernel.General;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.General
{
	[Route("api/kernel/notification/servidores-smtp")]
	public class ServidoresSMTPController : CatalogController<ServidorSMTPFacade, ServidorSMTPService, Miratix.Kernel.General.ServidorSMTPInfo>
	{
		public ServidoresSMTPController()
			: base(new ServidorSMTPFacade())
		{ }
	}
}
