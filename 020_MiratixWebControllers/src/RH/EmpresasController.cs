/*
 * Maps api/rh/empresas to the inherited catalog actions, backed by one EmpresaFacade created in
 * the constructor, and adds no actions of its own.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/empresas")]
    public class EmpresasController : CatalogController<EmpresaFacade, EmpresaService, EmpresaInfo>
    {
        public EmpresasController()
            : base(new EmpresaFacade())
        {

        }
    }
}
