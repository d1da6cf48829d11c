/*
 * Publishes software contacts under api/mantenimiento/softwares-contactos. Every action is
 * inherited from CatalogController and backed by a SoftwareContactoFacade.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/softwares-contactos")]
	public class SoftwaresContactosController : CatalogController<SoftwareContactoFacade, SoftwareContactoService, SoftwareContactoInfo>
	{
		#region Constructors

		public SoftwaresContactosController()
			: base(new SoftwareContactoFacade())
		{
		}

		#endregion
	}
}
