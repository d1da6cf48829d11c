/*
 * Exposes work orders under api/mantenimiento/ordenes through DocumentController's document
 * actions, plus three actions that assign, list and unassign resources on one order. Orders are
 * keyed here by a string id and resources by an integer. Each action creates an OrdenFacade and
 * passes SessionID first.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/ordenes")]
	public class OrdenesController : DocumentController<OrdenInfo, OrdenDetail, OrdenService, OrdenFacade>
	{
		#region Constructors

		public OrdenesController()
			: base(new OrdenFacade())
		{
		}

		#endregion

		[HttpPost]
		[Route("asignar-recurso")]
		public void AsignarRecurso(String idOrden, Int32 idRecurso)
		{
			try
			{
				var facade = new OrdenFacade();
				facade.AsignarRecurso(SessionID, idOrden, idRecurso);
			}
			catch (Exception e)
			{
				HandleException("Error al asignar recurso", e);
			}
		}

		[HttpGet]
		[Route("list-recursos")]
		public List<RecursoItem> ListRecursos(String idOrden)
		{
			// Remains null if Recursos throws and HandleException returns.
			var list = default(List<RecursoItem>);

			try
			{
				var facade = new OrdenFacade();
				list = facade.Recursos(SessionID, idOrden);
			}
			catch (Exception e)
			{
				HandleException("Error al obtener listado de recursos", e);
			}

			return list;
		}

		[HttpDelete]
		[Route("desasignar-recurso")]
		public void DesasignarRecurso(String idOrden, Int32 idRecurso)
		{
			try
			{
				var facade = new OrdenFacade();
				facade.DesasignarRecurso(SessionID, idOrden, idRecurso);
			}
			catch (Exception e)
			{
				HandleException("Error al desasignar recurso", e);
			}
		}
	}
}
