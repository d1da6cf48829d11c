/*
 * A period of a pay periodicity with a code, a name, pay and incident date ranges, and its days.
 * Its State decides how PeriodicidadPagoService.Update treats it.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    public class PeriodoItem : TrackableItem
    {
        public int ID { get; set; }

        public string Codigo { get; set; }

        public string Nombre { get; set; }

        public DateTime FechaIniPago { get; set; }

        public DateTime FechaFinPago { get; set; }

        public DateTime FechaIniIncidencia { get; set; }

        public DateTime FechaFinIncidencia { get; set; }

        public List<PeriodoDiaItem> PeriodoDias { get; set; }

        /// <summary>
        /// PeriodoDias starts empty, so saving a period without days runs no day procedures. The
        /// four dates stay DateTime.MinValue until set.
        /// </summary>
        public PeriodoItem()
        {
            Codigo = string.Empty;
            Nombre = string.Empty;
            PeriodoDias = new List<PeriodoDiaItem>();
        }
    }
}
