/*
 * Exposes the Ventas empresas catalog at api/ventas/empresas through CatalogController and a new
 * EmpresaFacade.
 */
using Miratix.Business.Ventas;
using Miratix.Kernel.Common;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Ventas
{
    [Route("api/ventas/empresas")]
    public class EmpresasController : CatalogController<EmpresaFacade, EmpresaService, EmpresaInfo>
    {
        public EmpresasController()
            : base(new EmpresaFacade())
        {
        }
    }
}
