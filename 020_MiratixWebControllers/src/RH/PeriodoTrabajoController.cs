/*
 * Serves PeriodoTrabajo data over HTTP. It reads periods for one employee across a date span, or
 * for one branch on one day, and writes shift and schedule changes back either as a typed list or
 * as a DataTable tied to a date. Each action builds its own PeriodoTrabajoFacade and passes the
 * caller's SessionID first, so no state is kept between calls. Any exception goes to
 * HandleException; if that returns, read actions answer null and the list update answers false.
 */
using Miratix.Business.RH;
using Miratix.Business.RH.Tiempo.Facades;
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/periodos-trabajo")]
    public class PeriodoTrabajoController : Kernel.BaseController
    {
        [HttpGet]
        [Route("get-periodo-trabajo")]
        public List<PeriodoTrabajoInfo> GetPeriodoTrabajo(Int32 idEmpleado, DateTime fechaIni, DateTime fechaFin)
        {
            try
            {
                PeriodoTrabajoFacade fac = new PeriodoTrabajoFacade();
                return fac.GetPeriodoTrabajo(SessionID, idEmpleado, fechaIni, fechaFin);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            // Reached only after HandleException returns, so a failed read reaches the client as
            // null and not as an empty list.
            return null;
        }

        [HttpPost]
        [Route("update-periodo-turno-horario")]
        public Boolean UpdatePeriodoTurnoHorario([FromBody] List<PeriodoTrabajoInfo> periodos)
        {
            try
            {
                PeriodoTrabajoFacade fac = new PeriodoTrabajoFacade();
                fac.UpdatePeriodoTurnoHorario(SessionID, periodos);
                // True means only that the facade call did not throw.
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return false;
        }

        [HttpGet]
        [Route("get-periodo-trabajo-fecha")]
        public DataTable GetPeriodoTrabajoFecha(Int32 idSucursal, DateTime fecha)
        {
            // Starts null so that a caught exception leaves null as the returned value.
            DataTable dtbPeriodo = null;
            try
            {
                PeriodoTrabajoFacade fac = new PeriodoTrabajoFacade();
                dtbPeriodo = fac.GetPeriodoTrabajoFecha(SessionID, idSucursal, fecha);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return dtbPeriodo;
        }

        [HttpPost]
        [Route("update-periodo-turno-horario-fecha")]
        public void UpdatePeriodoFecha(DateTime fecha, [FromBody] DataTable empleados)
        {
            try
            {
                PeriodoTrabajoFacade fac = new PeriodoTrabajoFacade();
                fac.UpdatePeriodoFecha(SessionID, fecha, empleados);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
    }
}
