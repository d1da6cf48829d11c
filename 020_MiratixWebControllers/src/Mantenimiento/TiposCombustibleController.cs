/*
 * Serves fuel types under api/mantenimiento/tipos-combustible. Besides the inherited catalog
 * actions, a load-list endpoint returns every fuel type through TipoCombustibleFacade.LoadList.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/tipos-combustible")]
	public class TiposCombustibleController : CatalogController<TipoCombustibleFacade, TipoCombustibleService, TipoCombustibleInfo>
	{
		#region Constructors

		public TiposCombustibleController()
			: base(new TipoCombustibleFacade())
		{
		}

		#endregion

		[HttpGet]
		[Route("load-list")]
		public List<TipoCombustibleItem> LoadList()
		{
			// Unlike the other load-list actions, this one takes no branch id, so the facade
			// receives only SessionID. An empty list is returned if that call throws and
			// HandleException returns.
			var list = new List<TipoCombustibleItem>();

			try
			{
				var facade = new TipoCombustibleFacade();
				list = facade.LoadList(SessionID);
			}
			catch (Exception e)
			{
				HandleException("Error al cargar los tipos de combustible.", e);
			}

			return list;
		}
	}
}
