/*
 * Describes one payroll class of a company: its key, its description, and the percentage and
 * day-count settings that a CedulaFiniquitoInfo reaches through its Clase property.
 */
using System;

namespace Miratix.Business.RH
{
    public class ClaseNomina
    {
        #region Atributos

        public int IdClaseNomina { get; set; }
        public String Clase { get; set; }
        public String Descripcion { get; set; }
        public int IdCompania { get; set; }
        public decimal PorcPrimaVacacional { get; set; }
        public decimal PorcPrimaAntiguedad { get; set; }
        public decimal PorcVeinteDiasAnio { get; set; }
        public int Aguinaldo { get; set; }
        public int AguinaldoSindicato { get; set; }
        public int LimiteAguinaldoSindicato { get; set; }

        #endregion

        /// <summary>
        /// Only the strings are initialized, to empty. Every numeric setting starts at zero until
        /// it is assigned.
        /// </summary>
        public ClaseNomina()
        {
            Clase = String.Empty;
            Descripcion = String.Empty;
        }
    }
}
