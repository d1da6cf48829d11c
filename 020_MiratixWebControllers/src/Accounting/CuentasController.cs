/*
 * Exposes a GET endpoint that imports accounts for the company id taken from the query string. The
 * work is delegated to CuentaFacade, and any exception is passed to the base controller's
 * HandleException; the action returns nothing.
 */
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using FensaLin.Custom.Contabilidad;
using System;

namespace Miratix.Web.Controllers.Accounting
{
    [Route("api/custom/zalteza/contabilidad/cuentas")]
    public class CuentasController : BaseController
    {
        [HttpGet]
        [Route("importar-cuentas")]
        public void ImportarCuentas(int IdEmpresa)
        {
            try
            {
                // A new facade is built on each request, so no state carries over between calls.
                var facade = new CuentaFacade();
                facade.ImportarCuentas(IdEmpresa);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
    }
}
