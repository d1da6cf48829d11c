/*
 * Serves the person catalog at api/kernel/general/personas, backed by a new PersonaFacade with no
 * extra actions.
 */
using Miratix.Kernel.General;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.General
{
	[Route("api/kernel/general/personas")]
	public class PersonasController : CatalogController<PersonaFacade, PersonaService, PersonaInfo>
	{
		public PersonasController() : base(new PersonaFacade())
		{ }
	}
}
