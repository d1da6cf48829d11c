using Miratix.Business.Contabilidad;
using Miratix.Web;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Contabilidad
{
	/// <summary>
	/// Controlador para consultar/administrar la infromacion de la tabla [erp].[CategoriasUnidadesMedida]
	/// </summary>
	[Route("api/contabilidad/categorias-unidades-medida")]
    public class CategoriasUnidadesMedidaController : CatalogController<CategoriaUnidadesMedidaFacade, CategoriaUnidadesMedidaService, CategoriaUnidadesMedidaInfo>
    {
        /// <summary>
        /// Este constructor inicializa el controlador de la tabla erp.CategoriasUnidadesMedida y establece la relacion con la fachada de negocio.
        /// </summary>
        public CategoriasUnidadesMedidaController(): base(new CategoriaUnidadesMedidaFacade())       
        {
		}
	}
}
