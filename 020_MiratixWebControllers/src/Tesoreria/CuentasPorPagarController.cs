/*
 * Publishes the DocumentController endpoints for cuentas por pagar, with CuentaPorPagarInfo
 * headers and CuentaPorPagarDetail lines, at api/tesoreria/cuentas-por-pagar through a new
 * CuentaPorPagarFacade.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Web.Controllers.Kernel;
using Miratix.Business.Tesoreria;

namespace Miratix.Web.Controllers.Tesoreria
{
    [Route("api/tesoreria/cuentas-por-pagar")]
    public class CuentasPorPagarController : DocumentController<CuentaPorPagarInfo, CuentaPorPagarDetail, CuentaPorPagarService,CuentaPorPagarFacade>
    {
        public CuentasPorPagarController() : 
            base(new CuentaPorPagarFacade())
        {
        }
    }
}
