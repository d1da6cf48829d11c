/*
 * Serves owners under api/mantenimiento/propietarios. Besides the inherited catalog actions, a
 * load-list endpoint returns one branch's owners through PropietarioFacade.LoadList.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/propietarios")]
	public class PropietariosController : CatalogController<PropietarioFacade, PropietarioService, PropietarioInfo>
	{
		#region Constructors

		public PropietariosController()
			: base(new PropietarioFacade())
		{
		}

		#endregion

		[HttpGet]
		[Route("load-list")]
		public List<PropietarioItem> LoadList(Int32 idSucursal)
		{
			// Begins empty, so if LoadList throws and HandleException returns, clients receive an
			// empty list.
			var list = new List<PropietarioItem>();

			try
			{
				var facade = new PropietarioFacade();
				list = facade.LoadList(SessionID, idSucursal);
			}
			catch (Exception e)
			{
				HandleException("Error al cargar los propietarios.", e);
			}

			return list;
		}
	}
}
