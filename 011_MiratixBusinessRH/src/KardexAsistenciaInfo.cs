/*
 * Holds one day's attendance status for an employee, with optional incident, folio, notes and a
 * manual flag, plus slots for the related incident, work period and punch record.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    public class KardexAsistenciaInfo : TrackableItem
    {
        public Int32 ID { get; set; }
        public DateTime Fecha { get; set; }
        public Int32 IdEmpleado { get; set; }
        public Int32 IdPeriodoTrabajo { get; set; }
        public String Estatus { get; set; }
        public Int32 IdIncidencia { get; set; }
        public String Folio { get; set; }
        public String Observaciones { get; set; }
        public Boolean Manual { get; set; }

        /// <summary>
        /// These related objects aren't created by the constructor and stay null until a caller
        /// fills them.
        /// </summary>
        public IncidenciaInfo Incidencia { get; set; }
        public PeriodoTrabajoInfo PeriodoTrabajo { get; set; }
        public ChecadaInfo Checada { get; set; }

        /// <summary>
        /// Folio and Observaciones start empty instead of null.
        /// </summary>
        public KardexAsistenciaInfo()
        {
            Folio = String.Empty;
            Observaciones = String.Empty;
        }
    }
}
