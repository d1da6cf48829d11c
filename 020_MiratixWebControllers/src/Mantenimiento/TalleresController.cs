/*
 * Serves workshops under api/mantenimiento/talleres. Besides the inherited catalog actions, a
 * load-list endpoint filters workshops by branch and service type through TallerFacade.LoadList.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/talleres")]
	public class TalleresController : CatalogController<TallerFacade, TallerService, TallerInfo>
	{
		#region Constructors

		public TalleresController()
			: base(new TallerFacade())
		{
		}

		#endregion

		[HttpGet]
		[Route("load-list")]
		public List<TallerItem> LoadList(Int32 idSucursal, Int32 idTipoServicio)
		{
			// Unlike the neighbouring load-list actions, this starts as null, so a failure
			// absorbed by HandleException returns null.
			var list = default(List<TallerItem>);

			try
			{
				var facade = new TallerFacade();
				// The facade takes the service type before the branch, the reverse of this
				// action's parameter order. Both arguments are Int32, so swapping them would
				// compile but query the wrong values.
				list = facade.LoadList(SessionID, idTipoServicio, idSucursal);
			}
			catch (Exception e)
			{
				HandleException("Error al obtener talleres", e);
			}

			return list;
		}
	}
}
