/*
 * Extends the classification-group catalog with load-entidades, which fetches a table from
 * GrupoClasificacionesFacade.LoadEntidades and maps its rows to EntidadClasificaciones objects
 * through DataTableUtils.ToList.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Common;
using Miratix.Kernel.General;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.General
{
	[Route("api/kernel/general/clasificaciones-grupos")]
	public class ClasificacionesGruposController : CatalogController<GrupoClasificacionesFacade, GrupoClasificacionesService, GrupoClasificacionesInfo>
	{
		public ClasificacionesGruposController() : base(new GrupoClasificacionesFacade())
		{
		}

		[HttpGet]
		[Route("load-entidades")]
		public List<EntidadClasificaciones> LoadEntidades()
		{
			// Starts as an empty list, so a failure that HandleException returns from yields an
			// empty array rather than null.
			List<EntidadClasificaciones> list = new List<EntidadClasificaciones>();
			try
			{
				var f = new GrupoClasificacionesFacade();
				var table = f.LoadEntidades(SessionID);
				list = DataTableUtils.ToList<EntidadClasificaciones>(table);
				return list;
			}
			catch( Exception ex )
			{
				HandleException("Mensaje de error", ex);
			}
			return list;
		}
	}
}
