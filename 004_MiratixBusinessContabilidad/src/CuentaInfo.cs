/*
 * Holds one account node of a hierarchy. Besides the inherited hierarchy fields, it carries
 * account type, cash-flow category, currency, balance, last-movement date, a postability flag,
 * business segment and SAT grouping code.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    [Serializable]
    public class CuentaInfo : HierarchyInfo<CuentaInfo>
    {
        #region Atributos

        internal string _CuentaNombre;

        #endregion

        #region Propiedades

        public int IdCuentaTipo { get; set; }
        public int IdCategoriaFlujo { get; set; }
        public int IdDivisa { get; set; }
        public decimal Saldo { get; set; }
        public DateTime FechaUltMovto { get; set; }
        public bool Afectable { get; set; }
        public int IdSegmentoNegocio { get; set; }
        public string AgrupadorSAT { get; set; }

        public string CuentaNombre
        {
            get
            {
                // Computed on every read. For Code "110" and Nombre "Caja" it yields "110-Caja".
                return Code + "-" + Nombre;
            }
        }
        
        #endregion

        #region Constructores

        public CuentaInfo()
        {
            // AgrupadorSAT starts empty rather than null.
            AgrupadorSAT = string.Empty;
        }

        #endregion
    }
}
