/*
 * Extends the language catalog with load-list, which converts the facade's language table into
 * IdiomaItem objects through DataTableUtils.ToList.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Common;
using Miratix.Kernel.General;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.General
{
	[Route("api/kernel/general/idiomas")]
	public class IdiomasController : CatalogController<IdiomaFacade, IdiomaService, IdiomaInfo>
	{
		public IdiomasController() : base(new IdiomaFacade())
		{
		}

		[HttpGet]
		[Route("load-list")]
		public List<IdiomaItem> LoadList(int IdEmpresa)
		{
			// Pre-filled with an empty list, so a failure that HandleException returns from yields
			// an empty array instead of null.
			List<IdiomaItem> list = new List<IdiomaItem>();
			try
			{
				var f = new IdiomaFacade();
				var table = f.LoadList(SessionID);
				list = DataTableUtils.ToList<IdiomaItem>(table);
				return list;
			}
			catch (Exception ex)
			{
				HandleException("Mensaje de error", ex);
			}
			return list;
		}
	}
}
