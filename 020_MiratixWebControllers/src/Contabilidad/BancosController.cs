using Miratix.Business.Contabilidad;
using Miratix.Web;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Contabilidad
{
	/// <summary>
	/// Controlador para consultar/administrar la infromacion de la tabla [erp].[Bancos]
	/// </summary>
	[Route("api/contabilidad/bancos")]
    public class BancosController : CatalogController<BancoFacade, BancoService, BancoInfo>
    {
        /// <summary>
        /// Este constructor inicializa el controlador de la tabla erp.Bancos y establece la relacion con la fachada de negocio.
        /// </summary>
        public BancosController(): base(new BancoFacade())       
        {
		}
	}
}
