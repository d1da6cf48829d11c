/*
 * Serves operating systems under api/mantenimiento/sistemas-operativos. Besides the inherited
 * catalog actions, a load-list endpoint returns one branch's entries through
 * SistemaOperativoFacade.LoadList.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/sistemas-operativos")]
	public class SistemasOperativosController : CatalogController<SistemaOperativoFacade, SistemaOperativoService, SistemaOperativoInfo>
	{
		#region Constructors

		public SistemasOperativosController()
			: base(new SistemaOperativoFacade())
		{
		}

		#endregion

		[HttpGet]
		[Route("load-list")]
		public List<SistemaOperativoItem> LoadList(Int32 idSucursal)
		{
			// Initialized empty, so if LoadList throws and HandleException returns, the response
			// is an empty list rather than null.
			var list = new List<SistemaOperativoItem>();

			try
			{
				var facade = new SistemaOperativoFacade();
				list = facade.LoadList(SessionID, idSucursal);
			}
			catch (Exception e)
			{
				HandleException("Error al cargar los sistemas operativos.", e);
			}

			return list;
		}
	}
}
