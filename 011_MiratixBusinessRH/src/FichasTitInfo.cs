/*
 * Plain data shapes for a ficha document. The header holds the employee, payroll keys, period and
 * totals over a list of FichasTitDetail lines, and each line holds a concept, an amount and an
 * account id. EntityAttribute pairs each id property with the service and info type named in it.
 */
using System;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
    public class FichasTitDetail : DocumentDetail
    {
        [EntityAttribute("Concepto", typeof(ConceptosFichasService), typeof(ConceptosFichasInfo))]
        public int IdConcepto { get; set; }
        public ConceptosFichasInfo Concepto { get; set; }
        public decimal Importe { get; set; }
        public int IdCuenta { get; set; }

        public FichasTitDetail() {}
    }

    [JsonObject()]
    public class FichasTitInfo : DocumentInfo<FichasTitDetail>
    {
        [EntityAttribute("Empleado", typeof(EmpleadoService), typeof(EmpleadoInfo))]
        public int IdEmpleado { get; set; }
        public int ConceptoAdam { get; set; }
        public string Compania { get; set; }
        public string ClaseNomina { get; set; }       
        public string TipoNomina { get; set; }
        public int Ejercicio { get; set; }
        public int PeriodoDescontar { get; set; }
        public decimal TotalFicha { get; set; }
        public decimal MontoDescontar { get; set; }
        public int IdTipoDescuento { get; set; }
        public int IdWorkFlowStep { get; set; }
        public string Descripcion { get; set; }
        public string Tipo { get; set; }
        public DateTime FechaPago { get; set; }
        public decimal TotalCargo { get; set; }

        /// <summary>
        /// Only the three payroll key strings are set to empty here; Descripcion and Tipo start as
        /// null and FechaPago as DateTime.MinValue.
        /// </summary>
        public FichasTitInfo() 
        {
            Compania = string.Empty;
            ClaseNomina = string.Empty;
            TipoNomina = string.Empty;
        }
    }
}
