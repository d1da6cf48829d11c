/*
 * Reads and generates PeriodoVacacional records for one employee. Obtener loads the period for a
 * single vacation range. The two Generar overloads ask the facade to build periods, either for one
 * range id or for a date span that yields a list. Both pass the Regenerar and Manual flags through
 * unchanged. Each action uses a new facade with SessionID, and a caught failure ends in null.
 */
using Miratix.Business.RH.Tiempo;
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/periodos-vacacionales")]
    public class PeriodosVacacionalesController : Kernel.BaseController
    {
        [HttpGet]
        [Route("obtener")]
        public PeriodoVacacionalInfo Obtener(Int32 IdEmpleado, Int32 IdRangoVacacional)
        {
            try
            {
                PeriodoVacacionalFacade fac = new PeriodoVacacionalFacade();
                return fac.Obtener(SessionID, IdEmpleado, IdRangoVacacional);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            // Null here means the facade threw and HandleException returned.
            return null;
        }

        [HttpGet]
        [Route("obtener-generar")]
        public PeriodoVacacionalInfo Generar(Int32 IdEmpleado, Int32 IdRangoVacacional, Boolean Regenerar, Boolean Manual)
        {
            try
            {
                PeriodoVacacionalFacade fac = new PeriodoVacacionalFacade();
                return fac.Generar(SessionID, IdEmpleado, IdRangoVacacional, Regenerar, Manual);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return null;
        }

        /// <summary>
        /// This overload has the same name as the range-based Generar. Its own route keeps the two
        /// apart: this one takes dates instead of a range id and returns a list.
        /// </summary>
        [HttpGet]
        [Route("obtener-generar-by-fechas")]
        public List<PeriodoVacacionalInfo> Generar(Int32 IdEmpleado, DateTime FechaIni, DateTime FechaFin, Boolean Regenerar, Boolean Manual)
        {
            try
            {
                PeriodoVacacionalFacade fac = new PeriodoVacacionalFacade();
                return fac.Generar(SessionID, IdEmpleado, FechaIni, FechaFin, Regenerar, Manual);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return null;
        }
    }
}
