using Miratix.Business.Contabilidad;
using Miratix.Web;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Contabilidad
{
	/// <summary>
	/// Controlador para consultar/administrar la infromacion de la tabla [erp].[CategoriasArticulos]
	/// </summary>
	[Route("api/contabilidad/categorias-articulos")]
    public class CategoriasArticulosController : CatalogController<CategoriaArticulosFacade, CategoriaArticulosService, CategoriaArticulosInfo>
    {
        /// <summary>
        /// Este constructor inicializa el controlador de la tabla erp.CategoriasArticulos y establece la relacion con la fachada de negocio.
        /// </summary>
        public CategoriasArticulosController(): base(new CategoriaArticulosFacade())       
        {
		}
	}
}
