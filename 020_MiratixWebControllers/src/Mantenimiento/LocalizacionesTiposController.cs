/*
 * Serves location types under api/mantenimiento/localizaciones-tipos. Besides the inherited
 * catalog actions, a load-list endpoint returns the types for one branch through
 * LocalizacionTipoFacade.LoadList.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/localizaciones-tipos")]
	public class LocalizacionesTiposController : CatalogController<LocalizacionTipoFacade, LocalizacionTipoService, LocalizacionTipoInfo>
	{
		#region Constructors

		public LocalizacionesTiposController()
			: base(new LocalizacionTipoFacade())
		{
		}

		#endregion

		[HttpGet]
		[Route("load-list")]
		public List<LocalizacionTipoItem> LoadList(Int32 idSucursal)
		{
			// Initialized empty, so a failed LoadList whose exception HandleException absorbs
			// still answers with an empty list rather than null.
			var list = new List<LocalizacionTipoItem>();

			try
			{
				var facade = new LocalizacionTipoFacade();
				list = facade.LoadList(SessionID, idSucursal);
			}
			catch (Exception e)
			{
				HandleException("Error al cargar los tipos de localización.", e);
			}

			return list;
		}
	}
}
