/*
 * Serves resources under api/mantenimiento/recursos. To the inherited catalog actions it adds a
 * search by keyword within a branch, limited to one service type, through
 * RecursoFacade.BuscarRecursos.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/recursos")]
	public class RecursosController : CatalogController<RecursoFacade, RecursoService, RecursoInfo>
	{
		#region Constructors

		public RecursosController()
			: base(new RecursoFacade())
		{
		}

		#endregion

		[HttpGet]
		[Route("search-recurso")]
		public List<RecursoItem> searchKeyword(Int32 idBranch, String keyword, Int32 idServicioTipo)
		{
			var list = default(List<RecursoItem>);

			try
			{
				var facade = new RecursoFacade();
				list = facade.BuscarRecursos(SessionID, idBranch, keyword, idServicioTipo);
			}
			catch (Exception e)
			{
				HandleException("Error al obtener listado de recursos", e);
			}

			return list;
		}
	}
}
