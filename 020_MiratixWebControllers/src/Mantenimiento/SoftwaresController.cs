/*
 * Serves software records under api/mantenimiento/softwares. Besides the inherited catalog
 * actions, a load-list endpoint returns one branch's software through SoftwareFacade.LoadList.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/softwares")]
	public class SoftwaresController : CatalogController<SoftwareFacade, SoftwareService, SoftwareInfo>
	{
		#region Constructors

		public SoftwaresController()
			: base(new SoftwareFacade())
		{
		}

		#endregion

		[HttpGet]
		[Route("load-list")]
		public List<SoftwareItem> LoadList(Int32 idSucursal)
		{
			// Starts empty, so a handled failure still returns an empty list.
			var list = new List<SoftwareItem>();

			try
			{
				var facade = new SoftwareFacade();
				list = facade.LoadList(SessionID, idSucursal);
			}
			catch (Exception e)
			{
				HandleException("Error al cargar los softwares.", e);
			}

			return list;
		}
	}
}
