/*
 * Extends the format-type catalog with load-formatos, which returns the formats the facade lists
 * for a format-type code and a company id.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.General;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.General
{
	[Route("api/kernel/general/tipos-formato")]
	public class FormatosTiposController : CatalogController<FormatoTipoFacade, FormatoTipoService, FormatoTipoInfo>
	{
		public FormatosTiposController()
			: base(new FormatoTipoFacade())
		{ }

		[HttpGet]
		[Route("load-formatos")]
		public List<FormatoItem> LoadFormatos(string codigoTipoFormato, int idEmpresa)
		{
			var list = new List<FormatoItem>();
			try
			{
				// The facade's list goes back to the client as is. On failure the action returns
				// null once HandleException returns.
				var formats = Facade.LoadFormatos(SessionID, codigoTipoFormato, idEmpresa);
				return formats;
			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
		}
	}
}
