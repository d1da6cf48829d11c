/*
 * Extends the generic document controller at api/rh/fichas-tit with four actions keyed by a string
 * id or employee code: fetch employee data for a branch, deactivate, read an account value as an
 * int, and build accounts. Each action replaces the inherited Facade with a new FichasTitFacade
 * before calling it, so the instance from the constructor is not the one these actions use. Errors
 * go to the HandleException overload that takes no message.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Data;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/fichas-tit")]
    public class FichasTitController : DocumentController<FichasTitInfo, FichasTitDetail, FichasTitService, FichasTitFacade>
    {
        public FichasTitController() 
            : base(new FichasTitFacade())
        {
        }

        [HttpGet]
        [Route("empleado-info-ADAM")]
        public DataTable EmpleadoInfoADAM(int idSucursal, string codigoEmpleado)
        {
            try
            {
                this.Facade = new FichasTitFacade();
                // The facade takes the employee code before the branch id, the reverse of this
                // action's parameter order.
                return Facade.EmpleadoInfoADAM(SessionID, codigoEmpleado, idSucursal);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }            
        }

        [HttpPost]
        [Route("deactivate")]
        public void Deactivate(string idFichaTit)
        {
            try
            {
                this.Facade = new FichasTitFacade();
                Facade.Deactivate(SessionID, idFichaTit); 
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpGet]
        [Route("get-cuenta-empleado")]
        public int GetCuentaEmpleado(string idFichaTit)
        {
            try
            {
                this.Facade = new FichasTitFacade();
                return Facade.GetCuentaEmpleado(SessionID, idFichaTit); 
            }
            catch (Exception ex)
            {
                HandleException(ex);
                // After an error the result is 0, and this method gives the caller no other error
                // marker.
                return 0;
            }
        }

        [HttpPost]
        [Route("armar-cuentas")]
        public void ArmarCuentas(string IdFichaTit)
        {
            try
            {
                this.Facade = new FichasTitFacade();
                // ArmarCuenta runs for the single IdFichaTit given, and the action returns no
                // body.
                Facade.ArmarCuenta(SessionID, IdFichaTit);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
    }
}
