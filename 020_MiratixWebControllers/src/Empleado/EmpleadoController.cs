/*
 * Exposes an employee login endpoint that passes an employee number, a date and a password to
 * EmpleadoFacade and returns the employee record it produces.
 */
using Miratix.Web.Controllers.Kernel;
using FensaLin.Custom.RH;
using Microsoft.AspNetCore.Mvc;
using System;

namespace Miratix.Web.Controllers.Empleado
{
    [Route("api/custom/empleado")]
    public class EmpleadoController : BaseController
    {
        [HttpGet("login")]
        public EmpleadoInfo LoginEmpleado(string numEmpleado, DateTime fecha, string contrasena)
        {
            EmpleadoFacade facade;
            EmpleadoInfo responseData;
            try
            {
                facade = new EmpleadoFacade();
                // Unlike the other facade calls, no SessionID is passed here. A failure returns
                // the default value, null.
                responseData = facade.LoginEmpleado(numEmpleado, fecha, contrasena);
            }
            catch (Exception exception)
            {
                base.HandleException("Error al consultar la información del empleado.", exception);
                responseData = default(EmpleadoInfo);
            }

            return responseData;
        }
    }
}
