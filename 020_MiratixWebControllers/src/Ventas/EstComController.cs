/*
 * Maps the HierarchyController endpoints for estructura comercial to api/ventas/est-com with a new
 * EstructuraComercialFacade, and adds no actions of its own.
 */
using Miratix.Business.Ventas;
using Miratix.Kernel.Common;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Ventas
{
    [Route("api/ventas/est-com")]
    public class EstComController : HierarchyController<EstructuraComercialFacade, EstructuraComercialService, EstructuraComercialInfo>
    {
        public EstComController()
            : base(new EstructuraComercialFacade())
        {
        }
    }
}
