/*
 * Holds one employee's clock punches for a date and work period as plain properties with no logic:
 * entry, exit and meal start and end times, time worked, and the clock id for each punch.
 */
using Miratix.Data;
using Miratix.Kernel;
using System;

namespace Miratix.Business.RH
{
    public class ChecadaInfo
    {
        public int ID { get; set; }
        public DateTime Fecha { get; set; }
        public int IdEmpleado { get; set; }
        public int IdPeriodoTrabajo { get; set; }
        public DateTime? Entrada { get; set; }
        public DateTime? Salida { get; set; }
        public DateTime? ComidaInicio { get; set; } 
        public DateTime? ComidaFin { get; set; }
        public Int32 TiempoLaborado { get; set; }
        public Int32 IdChecadorEntrada { get; set; }
        public Int32 IdChecadorSalida { get; set; }
        public Int32 IdChecadorInicioComida { get; set; }
        public Int32 IdChecadorFinComida { get; set; } 
    }
}
