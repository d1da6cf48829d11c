/*
 * One span of a vacation request with start, end and day count, tied to a vacation period by id.
 * PeriodoVacacional is created empty, so it is never null on a new line.
 */
using Miratix.Kernel.Business;
using System;
using Newtonsoft.Json;
using Miratix.Business.RH.Tiempo;

namespace Miratix.Business.RH
{
    public class SolicitudVacacionalDetail : DocumentDetail
    {
        public DateTime FechaIni { get; set; }
        public DateTime FechaFin { get; set; }
        public int Dias { get; set; }

        public int IdPeriodoVacacional { get; set; }        
        public PeriodoVacacionalInfo PeriodoVacacional { get; set; }
        
        public SolicitudVacacionalDetail()
        {
            PeriodoVacacional = new PeriodoVacacionalInfo();
        }
    }
}
