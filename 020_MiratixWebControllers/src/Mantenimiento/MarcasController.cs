/*
 * Serves brands under api/maintenance/marcas, which uses the English segment where its neighbours
 * use mantenimiento. To the inherited catalog actions it adds a brand search filtered by service
 * type, plus saving and deleting sub-brands. Each call goes through a MarcaFacade with SessionID
 * passed first.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/maintenance/marcas")]
	public class MarcasController : CatalogController<MarcaFacade, MarcaService, MarcaInfo>
	{
		#region Constructors

		public MarcasController()
			: base(new MarcaFacade())
		{
		}

		#endregion

		[HttpGet]
		[Route("search-marca")]
		public List<MarcaItem> SearchKeyword(Int32 idBranch, String keyword, Int32 idServicioTipo)
		{
			// Null remains the answer if BuscarMarcas throws and HandleException returns.
			var list = default(List<MarcaItem>);

			try
			{
				var facade = new MarcaFacade();
				list = facade.BuscarMarcas(SessionID, idBranch, keyword, idServicioTipo);
			}
			catch (Exception e)
			{
				HandleException("Error al obtener listado de marcas", e);
			}

			return list;
		}

		[HttpGet]
		[Route("save-submarca")]
		public void SaveSubMarcas(Int32 idSubMarca, String nombre, Int32 idMarca, Int32 idCuenta)
		{
			// Created before the try, so an exception from the constructor bypasses
			// HandleException; only errors from SaveSubMarcas are handled.
			var facade = new MarcaFacade();
			try
			{
				facade.SaveSubMarcas(SessionID, idSubMarca, nombre, idMarca, idCuenta);
			}
			catch (Exception e)
			{
				HandleException("Error al guardar la submarca", e);
			}
		}

		[HttpGet]
		[Route("delete-submarca")]
		public void DeleteSubMarca(Int32 idSubMarca)
		{
			// Also created outside the try, so only DeleteSubMarcas failures reach
			// HandleException.
			var facade = new MarcaFacade();
			try
			{
				facade.DeleteSubMarcas(SessionID, idSubMarca);
			}
			catch (Exception e)
			{
				HandleException("Error al eliminar la submarca", e);
			}
		}
	}
}
