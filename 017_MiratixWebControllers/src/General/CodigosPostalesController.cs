/*
 * Extends the postal-code catalog with a keyword search that forwards the session, branch id,
 * keyword and state id to the facade's SearchKeyword.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.General;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.General
{
	[Route("api/kernel/general/codigos-postales")]
	public class CodigosPostalesController : CatalogController<CodigoPostalFacade, CodigoPostalService, CodigoPostalInfo>
	{
		public CodigosPostalesController()
			: base(new CodigoPostalFacade())
		{ }

		[HttpGet]
		[Route("search-codigo")]
		public List<CodigoPostalItem> SearchKeyword(int idBrach, string keyword, int idEstado)
		{
			try
			{
				var list = new List<CodigoPostalItem>();
				// A null or empty keyword skips the facade and returns an empty list, but a
				// whitespace-only keyword is still searched.
				if (keyword != null && keyword != String.Empty) {
					list = Facade.SearchKeyword(SessionID, idBrach, keyword, idEstado);
				}

				return list;
			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
		}

	}
}
