/*
 * Registers the company catalog at api/distribucion/empresas with the inherited catalog actions,
 * backed by a new EmpresaFacade.
 */
using Miratix.Business.Distribucion;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/empresas")]
    public class EmpresasController : CatalogController<EmpresaFacade, EmpresaService, EmpresaInfo>
    {
        public EmpresasController() : base(new EmpresaFacade()) { }
    }
}
