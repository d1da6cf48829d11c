/*
 * Publishes document types under api/mantenimiento/tipos-documento, with all actions inherited
 * from CatalogController over a DocumentoTipoFacade.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Mantenimiento
{
	[Route("api/mantenimiento/tipos-documento")]
	public class TiposDocumentoController : CatalogController<DocumentoTipoFacade, DocumentoTipoService, DocumentoTipoInfo>
	{
		#region Constructors

		public TiposDocumentoController()
			: base(new DocumentoTipoFacade())
		{
		}

		#endregion
	}
}
