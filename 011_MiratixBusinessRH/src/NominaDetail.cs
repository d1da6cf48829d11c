/*
 * One payroll line per concept and employee, holding the amount, reference and group text, plus
 * the ConceptoAdamInfo in Conepto and the EmpleadoInfo.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
    public class NominaDetail : DocumentDetail
    {
        public int IdConcepto { get; set; }
        public int IdEmpleado { get; set; }
        public decimal Importe { get; set; }
        public string Referencia { get; set; }
        public string Grupo { get; set; }
        public ConceptoAdamInfo Conepto { get; set; }
        public EmpleadoInfo Empleado { get; set; }

        public NominaDetail() { }
    }
}
