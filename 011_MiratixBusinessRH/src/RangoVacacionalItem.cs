/*
 * One row of a vacation table for a payroll class and years of service. It holds day counts,
 * including separate Sin variants of vacation and enjoyment days.
 */
using Miratix.Kernel.Business;


namespace Miratix.Business.RH
{
    public class RangoVacacionalItem : TrackableItem
    {
        public int ID { get; set; }
        public int IdClaseNomina { get; set; }
        public int Anios { get; set; }
        public int Dias { get; set; }
        public int DiasAcumulado { get; set; }
        public int DiasVacaciones { get; set; }
        public int DiasDisfrute { get; set; }
        public int DiasVacacionesSin { get; set; }
        public int DiasDisfruteSin { get; set; }
    }

}
