/*
 * Holds vacation data: an employee's vacation period with its allowed and authorized days, and the
 * vacation range it is measured against.
 */
using System;
using Miratix.Kernel.Common;
using Miratix.Kernel.Business;

namespace Miratix.Business.RH.Tiempo
{
    public class PeriodoVacacionalInfo
    {
        public int ID { get; set; }
        public int IdEmpleado { get; set; }
        public int DiasDisfrute { get; set; }
        public int DiasAutorizados { get; set; }
        /// <summary>
        /// Computed on every read as enjoyable days minus authorized days, for example 12 − 5 = 7.
        /// It becomes negative when more days are authorized than can be enjoyed.
        /// </summary>
        public int DiasDisponibles
        {
           get { return DiasDisfrute - DiasAutorizados; }
        }
        public DateTime FechaMin { get; set; }
        public DateTime FechaMax { get; set; }
        public int IdRangoVacacional{ get; set; }
        public RangoVacacionalInfo RangoVacacional{ get; set; }
    }

    public class RangoVacacionalInfo
    {
        public int ID{ get; set; }
        public int IdClaseNomina{ get; set; }
        public int Anios{ get; set; }
        public int Dias{ get; set; }
        public int DiasAcumulado{ get; set; }
        public int DiasVacaciones{ get; set; }
        public int DiasDisfrute { get; set; }

        public int DiasVacacionesSin { get; set; }
        public int DiasDisfruteSin { get; set; }
    }
}
