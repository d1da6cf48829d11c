/*
 * Extends the printer catalog with load-list, which fetches the printer table for the given
 * company id and maps each row to an ImpresoraItem through DataTableUtils.ToList.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Common;
using Miratix.Kernel.General;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.General
{
	[Route("api/kernel/general/impresoras")]
	public class ImpresorasController : CatalogController<ImpresoraFacade, ImpresoraService, ImpresoraInfo>
	{
		public ImpresorasController() : base(new ImpresoraFacade())
		{
		}

		[HttpGet]
		[Route("load-list")]
		public List<ImpresoraItem> LoadList(int IdEmpresa)
		{
			// Pre-filled with an empty list, so a handled failure returns an empty array rather
			// than null.
			List<ImpresoraItem> list = new List<ImpresoraItem>();
			try
			{
				var f = new ImpresoraFacade();
				var table = f.LoadList(SessionID, IdEmpresa);
				list = DataTableUtils.ToList<ImpresoraItem>(table);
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
