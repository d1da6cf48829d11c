/*
 * Serves license types under api/mantenimiento/tipos-licencias. Besides the inherited catalog
 * actions, a load-list endpoint returns one branch's types through TipoLicenciaFacade.LoadList.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/tipos-licencias")]
	public class TiposLicenciasController : CatalogController<TipoLicenciaFacade, TipoLicenciaService, TipoLicenciaInfo>
	{
		#region Constructors

		public TiposLicenciasController()
			: base(new TipoLicenciaFacade())
		{
		}

		#endregion

		[HttpGet]
		[Route("load-list")]
		public List<TipoLicenciaItem> LoadList(Int32 idSucursal)
		{
			// Begins empty, so if LoadList throws and HandleException returns, the caller gets an
			// empty list.
			var list = new List<TipoLicenciaItem>();

			try
			{
				var facade = new TipoLicenciaFacade();
				list = facade.LoadList(SessionID, idSucursal);
			}
			catch (Exception e)
			{
				HandleException("Error al cargar los tipos de licencia.", e);
			}

			return list;
		}
	}
}
