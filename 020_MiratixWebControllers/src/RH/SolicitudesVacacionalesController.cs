/*
 * Adds one action to the SolicitudVacacional document endpoints. It asks the facade to compute
 * detail lines for an employee, date span and branch, passing Regenerar and Manual straight
 * through. It answers null if the call throws and HandleException returns.
 */
using Miratix.Business.RH;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/solicitudes-vacacionales")]
    public class SolicitudesVacacionalesController : DocumentController<SolicitudVacacionalInfo,
        SolicitudVacacionalDetail, SolicitudVacacionalService, SolicitudVacacionalFacade>
    {
        public SolicitudesVacacionalesController() : base(new SolicitudVacacionalFacade())
        {
        }

        [HttpGet]
        [Route("calcular-rango-vacacional")]
        public List<SolicitudVacacionalDetail> CalcularRangoVacacional(Int32 IdEmpleado, DateTime FechaIni, DateTime FechaFin, Int32 IdSucursal, Boolean Regenerar, Boolean Manual)
        {
            try
            {
                SolicitudVacacionalFacade fac = new SolicitudVacacionalFacade();
                // The list comes straight from the facade on a GET, so the computed lines are
                // returned to the client and are not written back by this action.
                return fac.CalcularRangoVacacional(SessionID, IdEmpleado, FechaIni, FechaFin, IdSucursal, Regenerar, Manual);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return null;
        }
    }
}
