/*
 * Serves telephone networks under api/mantenimiento/redes-telefonicas. Besides the inherited
 * catalog actions, a load-list endpoint returns one branch's networks through
 * RedTelefonicaFacade.LoadList.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/redes-telefonicas")]
	public class RedesTelefonicasController : CatalogController<RedTelefonicaFacade, RedTelefonicaService, RedTelefonicaInfo>
	{
		#region Constructors

		public RedesTelefonicasController()
			: base(new RedTelefonicaFacade())
		{
		}

		#endregion

		[HttpGet]
		[Route("load-list")]
		public List<RedTelefonicaItem> LoadList(Int32 idSucursal)
		{
			// Starts empty, so a failure absorbed by HandleException still yields an empty list
			// rather than null.
			var list = new List<RedTelefonicaItem>();

			try
			{
				var facade = new RedTelefonicaFacade();
				list = facade.LoadList(SessionID, idSucursal);
			}
			catch (Exception e)
			{
				HandleException("Error al cargar las redes telefónicas.", e);
			}

			return list;
		}
	}
}
