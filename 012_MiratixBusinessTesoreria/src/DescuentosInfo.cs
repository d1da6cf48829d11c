/*
 * Holds up to five discount percentages and their amounts, and totals the amounts.
 */
using System;

namespace Miratix.Business.Tesoreria
{
    public class DescuentosInfo
    {
        public decimal PorcentajeDescuento1 { get; set; }
        public decimal PorcentajeDescuento2 { get; set; }
        public decimal PorcentajeDescuento3 { get; set; }
        public decimal PorcentajeDescuento4 { get; set; }
        public decimal PorcentajeDescuento5 { get; set; }

        public decimal Descuento1 { get; set; }
        public decimal Descuento2 { get; set; }
        public decimal Descuento3 { get; set; }
        public decimal Descuento4 { get; set; }
        public decimal Descuento5 { get; set; }

        /// <summary>
        /// Sums the five amounts and rounds to two decimals with ties away from zero: 10.125 + 0.5
        /// = 10.625 becomes 10.63, where banker's rounding would give 10.62. Percentages do not
        /// enter the total.
        /// </summary>
        public decimal Total { get { return decimal.Round(Descuento1 + Descuento2 + Descuento3 + Descuento4 + Descuento5, 2, MidpointRounding.AwayFromZero);
            }
        }
    }
}
