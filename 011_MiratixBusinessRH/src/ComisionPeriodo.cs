/*
 * Records one commission period keyed by IdCedulaFiniquito. It holds the year and period number,
 * the start, end and pay dates, the amount, and whether it was paid.
 */
using System;

namespace Miratix.Business.RH
{
    public class ComisionPeriodo
    {
        #region Atributos

        public int IdCedulaFiniquito { get; set; }
        public int Anio { get; set; }
        public int Periodo { get; set; }
        public DateTime FechaInicio { get; set; }
        public DateTime FechaTermino { get; set; }
        public DateTime FechaPago { get; set; }
        public decimal Importe { get; set; }
        public bool Pagado { get; set; }

        #endregion
    }
}
