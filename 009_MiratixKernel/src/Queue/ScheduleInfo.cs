using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Miratix.Kernel.Queue
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ScheduleInfo : CatalogInfo 
    {
        #region constructors

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="ScheduleInfo"/>.
        /// </summary>
        public ScheduleInfo()
        {
            // Text fields default to empty rather than null.
            this.Nombre = string.Empty;
            this.Frecuencia = string.Empty;
            this.Descripcion = string.Empty;
        }

        #endregion
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public string Frecuencia { get; set; }
        /// <summary>
        /// Together with Frecuencia and the weekday and day-of-month flags, this describes when the
        /// schedule fires; the evaluation happens in ScheduleService.
        /// </summary>
        public int IntervaloFrecuencia { get; set; }      
        public int DiaMes { get; set; }
        public bool PrimerDiaMes { get; set; }
        public bool UltimoDiaMes { get; set; }
        public bool Lunes { get; set; }
        public bool Martes { get; set; }
        public bool Miercoles { get; set; }
        public bool Jueves { get; set; }
        public bool Viernes { get; set; }
        public bool Sabado { get; set; }
        public bool Domingo { get; set; }
        public DateTimeOffset HoraEjecucion { get; set; }
        //int
        public int IntervaloEjecucion { get; set; }
        //Dates
        public DateTime FechaIni { get; set; }
        public DateTime FechaFin { get; set; }
        /// <summary>
        /// Hora de inicio de la programacion
        /// </summary>    
        public DateTimeOffset HoraIni { get; set; }
        /// <summary>
        /// Hora fin de la programacion
        /// </summary>
        public DateTimeOffset HoraFin { get; set; }
        /// <summary>
        /// Last recorded review of this schedule, null until one is assigned.
        /// </summary>
        public ScheduleHistory LastReview { get; set; }
        /// <summary>
        /// Propiedad que establece si se evaluará la hora en la que está programada que se ejecute o no.
        /// </summary>
        public bool EvaluarHoraEjecucion { get; set; }
        /// <summary>
        /// Propiedad que estableche si se evaluará la fecha final del job o no.
        /// </summary>
        public bool EvaluarFechaFinal { get; set; }
    }

    /// <summary>
    /// One review entry of a schedule: the schedule ID and the time it was reviewed.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class ScheduleHistory
    {
        public int IdScheduleReview { get; set; }
        public int IdSchedule { get; set; }
        public DateTimeOffset Hora { get; set; }
    }
}
