/*
 * Serves tire positions under api/mantenimiento/llantas-posiciones. Besides the inherited catalog
 * actions, its load-list endpoint returns one branch's positions through
 * LlantaPosicionFacade.LoadList, with SessionID passed first.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/llantas-posiciones")]
	public class LlantasPosicionesController : CatalogController<LlantaPosicionFacade, LlantaPosicionService, LlantaPosicionInfo>
	{
		#region Constructors

		public LlantasPosicionesController()
			: base(new LlantaPosicionFacade())
		{
		}

		#endregion

		[HttpGet]
		[Route("load-list")]
		public List<LlantaPosicionItem> LoadList(Int32 idSucursal)
		{
			// Starts as an empty list, so if LoadList throws and HandleException returns, the
			// caller gets an empty array instead of null.
			var list = new List<LlantaPosicionItem>();

			try
			{
				var facade = new LlantaPosicionFacade();
				list = facade.LoadList(SessionID, idSucursal);
			}
			catch (Exception e)
			{
				HandleException("Error al cargar las posiciones de las llantas.", e);
			}

			return list;
		}
	}
}
