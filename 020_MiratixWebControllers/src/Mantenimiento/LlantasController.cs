/*
 * Serves tires under api/mantenimiento/llantas. Catalog actions come from CatalogController, and
 * SearchKeyword adds a keyword search within one branch that LlantaFacade.BuscarLlantas runs, with
 * sinVehiculo passed through as a filter flag.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/llantas")]
	public class LlantasController : CatalogController<LlantaFacade, LlantaService, LlantaInfo>
	{
		#region Constructors

		public LlantasController()
			: base(new LlantaFacade())
		{
		}

		#endregion

		[HttpGet]
		[Route("search-llantas")]
		public List<LlantaItem> SearchKeyword(Int32 idBranch, String keyword, Boolean sinVehiculo)
		{
			// Left null if BuscarLlantas throws and HandleException returns.
			var list = default(List<LlantaItem>);

			try
			{
				var facade = new LlantaFacade();
				list = facade.BuscarLlantas(SessionID, idBranch, keyword, sinVehiculo);
			}
			catch (Exception e)
			{
				HandleException("Error al obtener llantas", e);
			}

			return list;
		}
	}
}
