/*
 * Extends the Turno catalog endpoints with managing which employees belong to a shift. It lists a
 * shift's employees in a branch as a DataTable, adds an array of employees to a shift, and removes
 * one employee. Each action uses a fresh TurnoFacade with SessionID. The two write actions return
 * nothing, so a client sees a failure only through HandleException.
 */
using Miratix.Business.RH;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Data;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/turno")]
    public class TurnoController : CatalogController<TurnoFacade, TurnoService, TurnoInfo>
    {
        public TurnoController() : base(new TurnoFacade())
        {
        }

        [HttpGet]
        [Route("get-empleados-by-turno")]
        public DataTable GetEmpleadosByTurno(Int32 idTurno, Int32 idSucursal)
        {
            // Stays null when the facade throws, and that null is what the client receives.
            DataTable dtbTurno = null;
            try
            {
                TurnoFacade fac = new TurnoFacade();
                dtbTurno = fac.GetEmpleadosByTurno(SessionID, idTurno, idSucursal);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return dtbTurno;
        }

        [HttpPost]
        [Route("add-turno-empleados")]
        public void AddTurnoEmpleado(Int32 idTurno, [FromBody] EmpleadoItem[] empleados)
        {
            try
            {
                TurnoFacade fac = new TurnoFacade();
                fac.AddTurnoEmpleado(SessionID, idTurno, empleados);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpPost]
        [Route("remove-turno-empleado")]
        public void RemoveTurnoEmpleado(Int32 idEmpleado)
        {
            try
            {
                TurnoFacade fac = new TurnoFacade();
                // Only the employee id is passed, with no shift id, so the facade alone determines
                // which assignment is removed.
                fac.RemoveTurnoEmpleado(SessionID, idEmpleado);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
    }
    
}
