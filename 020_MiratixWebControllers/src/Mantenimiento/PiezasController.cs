/*
 * Publishes parts under api/mantenimiento/piezas, with all actions inherited from
 * CatalogController over a PiezaFacade.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/piezas")]
	public class PiezasController : CatalogController<PiezaFacade, PiezaService, PiezaInfo>
	{
		#region Constructors

		public PiezasController()
			: base(new PiezaFacade())
		{
		}

		#endregion
	}
}
