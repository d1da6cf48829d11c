/*
 * Holds one employee's scheduled work day: shift, cycle and schedule IDs, entry, lunch and exit
 * times with minute tolerances, expected worked time, schedule type and evaluation mode.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    public class PeriodoTrabajoInfo : TrackableItem
    {
        public Int32 ID { get; set; }
        public DateTime Fecha { get; set; }
        public Int32 IdEmpleado { get; set; }
        public Int32 IdTurno { get; set; }
        public Int32 Ciclo { get; set; }
        public Int32 Dia { get; set; }
        public Int32 IdHorario { get; set; }
        public DateTime? Entrada { get; set; }
        /// <summary>
        /// ChecadaService.Generar reads MinEntrada as minutes allowed before Entrada and MaxEntrada
        /// as minutes allowed after it. MinSalida and MaxSalida are read the same way around
        /// Salida.
        /// </summary>
        public Int32? MinEntrada { get; set; }
        public Int32? MaxEntrada { get; set; }
        public DateTime? Salida { get; set; }
        public Int32? MinSalida { get; set; }
        /// <summary>
        /// Generar replaces a value of 0 with the minutes left until 23:59 of Salida's date. A null
        /// value is left as is.
        /// </summary>
        public Int32? MaxSalida { get; set; }
        public DateTime? Comida { get; set; }
        /// <summary>
        /// Generar treats this as the lunch length in minutes and MaxComida as the minutes allowed
        /// after the expected lunch end.
        /// </summary>
        public Int32? TiempoComida { get; set; }
        public Int32? MaxComida { get; set; }
        public Int32? Retardo { get; set; }
        public Int32? Falta { get; set; }
        public Decimal TiempoLaboral { get; set; }
        public Boolean Manual { get; set; }
        public String TipoHorario { get; set; }
        public String TipoEvaluacion { get; set; }
        public String Origen { get; set; }

        public TurnoInfo Turno { get; set; }
        public HorarioInfo Horario { get; set; }

        /// <summary>
        /// Both strings start empty, so Generar's comparisons against "L" and the evaluation modes
        /// never meet null on a new instance.
        /// </summary>
        public PeriodoTrabajoInfo()
        {
            TipoHorario = String.Empty;
            TipoEvaluacion = String.Empty;
        }
    }
}
