/*
 * Exposes the Tesoreria empresas catalog at api/tesoreria/empresas, using only the
 * CatalogController endpoints and a new EmpresaFacade.
 */
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Business.Tesoreria;

namespace Miratix.Web.Controllers.Tesoreria
{
    [Route("api/tesoreria/empresas")]
    public class EmpresasController : CatalogController<EmpresaFacade, EmpresaService, EmpresaInfo> {
        public EmpresasController() : base(new EmpresaFacade()) { }
    }
}
