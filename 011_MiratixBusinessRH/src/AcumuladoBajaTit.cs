/*
 * Holds one set of payroll totals for a class, type and period, with its per-concept breakdown
 * kept as a list of AcumuladoDet.
 */
using System.Collections.Generic;

namespace Miratix.Business.RH
{
    public class AcumuladoBajaTit
    {
        #region Atributos
        public int IdAcumulado { get; set; }
        public int ClaseNomina { get; set; }
        public string TipoNomina { get; set; }
        public int  Periodo { get; set; }
        public decimal Percepciones { get; set; }
        public decimal Deducciones { get; set; }
        public decimal Neto { get; set; }
        /// <summary>
        /// The class never creates this list, so it stays null until a caller assigns one.
        /// </summary>
        public List<AcumuladoDet> AcumuladoDet { get; set; }
        #endregion

    }
}
