/*
 * One day of a pay period: an incident date, a holiday flag and an integer FormaPago. Its
 * inherited State decides whether it is deleted or saved.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    public class PeriodoDiaItem : TrackableItem
    {
        public int ID { get; set; }
        public DateTime FechaIncidencia { get; set; }
        public bool Feriado { get; set; }
        public int FormaPago { get; set; }

        public PeriodoDiaItem()
        {

        }
    }
}
