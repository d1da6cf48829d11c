/*
 * Exposes one GET endpoint that builds a new CuentaFacade, asks it to import accounts for the
 * given company id, and passes any exception to the inherited HandleException. The action returns
 * no body.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers.Kernel;
using FensaLin.Custom.Contabilidad;

namespace Miratix.Web.Controllers.Analytic
{
    [Route("api/custom/zalteza/contabilidad/cuentas")]
    public class CuentasController : BaseController
    {
        [Route("importar-cuentas")]
        [HttpGet]
        public void ImportarCuentas(int IdEmpresa)
        {
            try
            {
                CuentaFacade facade = new CuentaFacade();
                facade.ImportarCuentas(IdEmpresa);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }
    }
}
