/*
 * Serves services under api/mantenimiento/servicios. To the inherited catalog actions it adds
 * load-servicios, which returns the services belonging to one order through
 * ServicioFacade.LoadList.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/servicios")]
	public class ServiciosController : CatalogController<ServicioFacade, ServicioService, ServicioInfo>
	{
		#region Constructors

		public ServiciosController()
			: base(new ServicioFacade())
		{
		}

		#endregion

		#region Methods

		[HttpGet]
		[Route("load-servicios")]
		public List<ServicioItem> searchKeyword(String idOrden)
		{
			var list = default(List<ServicioItem>);

			try
			{
				var facade = new ServicioFacade();
				list = facade.LoadList(SessionID, idOrden);
			}
			catch (Exception e)
			{
				HandleException("Error al obtener listado de servicios", e);
			}

			return list;
		}

		#endregion
	}
}
