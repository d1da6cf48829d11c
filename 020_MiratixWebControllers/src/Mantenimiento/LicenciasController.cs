/*
 * Exposes software licenses under api/mantenimiento/licencias. The generic catalog actions come
 * from CatalogController, and this class adds three actions that list, attach and remove documents
 * tied to one license. Each action builds its own LicenciaFacade, passes the base SessionID first,
 * and sends any exception to HandleException with a Spanish message.
 */
using Miratix.Kernel.Business;
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/licencias")]
	public class LicenciasController : CatalogController<LicenciaFacade, LicenciaService, LicenciaInfo>
	{
		#region Constructors

		public LicenciasController()
			: base(new LicenciaFacade())
		{
		}

		#endregion

		[HttpGet]
		[Route("load-documentos")]
		public List<Documento> LoadDocumentos(Int32 idLicencia)
		{
			// Stays null unless LoadDocumentos returns, so if the call throws and HandleException
			// returns, the response is null rather than an empty list.
			var lista = default(List<Documento>);

			try
			{
				var facade = new LicenciaFacade();
				lista = facade.LoadDocumentos(SessionID, idLicencia);
			}
			catch (Exception e)
			{
				HandleException("Error al obtener documentos de la licencia de software", e);
			}

			return lista;
		}

		[HttpPost]
		[Route("agregar-documento")]
		public void AgregarDocumento(Int32 idLicencia, Int32 idTipoDocumento, [FromBody]FileInfo documento)
		{
			try
			{
				var facade = new LicenciaFacade();
				facade.AgregarDocumento(SessionID, idLicencia, idTipoDocumento, documento);
			}
			catch (Exception e)
			{
				HandleException("Error al guardar documento de la licencia de software", e);
			}
		}

		[HttpDelete]
		[Route("eliminar-documento")]
		public void EliminarDocumento(Int32 idLicencia, Int32 idTipoDocumento, Guid idArchivo)
		{
			try
			{
				var facade = new LicenciaFacade();
				facade.EliminarDocumento(SessionID, idLicencia, idTipoDocumento, idArchivo);
			}
			catch (Exception e)
			{
				HandleException("Error al eliminar documento de la licencia de software", e);
			}
		}
	}
}
