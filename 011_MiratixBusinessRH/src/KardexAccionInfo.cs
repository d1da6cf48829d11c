/*
 * Describes an action over a date span for one employee and shift, the date and days it takes
 * effect and the generated kardex ID, with its list of late-arrival dates as child rows.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Each row is tied to its parent through IdKardexAccion and records one late-arrival date.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class KardexAccionRetardoInfo
    {
        public Int32 ID { get; set; }
        public Int32 IdKardexAccion { get; set; }
        public DateTime FechaRetardo { get; set; }
    }

    [JsonObject(MemberSerialization.OptOut)]
    public class KardexAccionInfo
    {               
        public Int32 ID { get; set; }
        public Int32 IdTurno { get; set; }
        public Int32 IdEmpleado { get; set; }
        public DateTime Fecha { get; set; }
        public DateTime FechaIni { get; set; }
        public DateTime FechaFin { get; set; }
        public Int32 PeriodoDias { get; set; }
        public String Accion { get; set; }
        public Int32 DiasAccion { get; set; }
        public DateTime FechaAccion { get; set; }
        public Int32 IdKardexGenerado { get; set; }

        public List<KardexAccionRetardoInfo> Retardos { get; set; }

        /// <summary>
        /// Retardos starts empty rather than null, so rows can be added directly.
        /// </summary>
        public KardexAccionInfo()
        {
            Retardos = new List<KardexAccionRetardoInfo>();
        }
    }
}
