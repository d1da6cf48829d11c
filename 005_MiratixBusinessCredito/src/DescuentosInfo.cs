/*
 * Holds five discount percentages and five discount amounts, and exposes a rounded sum of the
 * amounts as Total.
 */
using Miratix.Business.Contabilidad;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using System;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Objeto DescuentosInfo
    /// </summary>
    public class DescuentosInfo
    {

        #region Properties

        #region PorcentajeDescuento1
        /// <summary>
        /// Total does not use the percentages; only the Descuento amounts are summed.
        /// </summary>
        public decimal PorcentajeDescuento1 { get; set; }
        #endregion

        #region PorcentajeDescuento2
        public decimal PorcentajeDescuento2 { get; set; }
        #endregion

        #region PorcentajeDescuento3
        public decimal PorcentajeDescuento3 { get; set; }
        #endregion

        #region PorcentajeDescuento4
        public decimal PorcentajeDescuento4 { get; set; }
        #endregion

        #region PorcentajeDescuento5
        public decimal PorcentajeDescuento5 { get; set; }
        #endregion

        #region Descuento1
        public decimal Descuento1{ get; set; }
        #endregion

        #region Descuento2
        public decimal Descuento2 { get; set; }
        #endregion

        #region Descuento3
        public decimal Descuento3 { get; set; }
        #endregion

        #region Descuento4
        public decimal Descuento4 { get; set; }
        #endregion

        #region Descuento5
        public decimal Descuento5 { get; set; }
        #endregion

        #region Total
        public decimal Total { get 
            {
                // Sums the five amounts and rounds to two decimals with midpoints away from zero.
                // For example, 1.005 with the rest at zero gives 1.01, and -1.005 gives -1.01.
                // Total is recomputed on every read and has no setter.
                return Decimal.Round(this.Descuento1 + this.Descuento2 + this.Descuento3 + this.Descuento4 + this.Descuento5, 2, MidpointRounding.AwayFromZero);
            } }
        #endregion
        #endregion

    }
}
