/*
 * Serves policies under api/mantenimiento/politicas. To the inherited catalog actions it adds a
 * keyword search within one branch, narrowed by a text tipo, which PoliticaFacade.BuscarPoliticas
 * performs.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/politicas")]
	public class PoliticasController : CatalogController<PoliticaFacade, PoliticaService, PoliticaInfo>
	{
		#region Constructors

		public PoliticasController()
			: base(new PoliticaFacade())
		{
		}

		#endregion

		[HttpGet]
		[Route("search-politica")]
		public List<PoliticaItem> SearchKeyword(Int32 idBranch, String keyword, String tipo)
		{
			var list = default(List<PoliticaItem>);

			try
			{
				// The fully qualified name is the same PoliticaFacade imported above. tipo is
				// passed as received, so a null or empty value is left for the facade to
				// interpret.
				var facade = new Miratix.Business.Mantenimiento.PoliticaFacade();
				list = facade.BuscarPoliticas(SessionID, idBranch, keyword, tipo);
			}
			catch (Exception e)
			{
				HandleException("Error al obtener listado de políticas", e);
			}

			return list;
		}
	}
}
