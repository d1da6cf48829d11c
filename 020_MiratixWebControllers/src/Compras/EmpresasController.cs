/*
 * Publishes the company catalog at api/compras/empresas purely through the endpoints inherited
 * from CatalogController, backed by a new EmpresaFacade.
 */
using Miratix.Business.Compras;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/empresas")]
    public class EmpresasController : CatalogController<EmpresaFacade, EmpresaService, EmpresaInfo>
    {
        public EmpresasController()
            : base(new EmpresaFacade())
        {
        }
    }
}
