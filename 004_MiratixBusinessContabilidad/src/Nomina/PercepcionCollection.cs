/*
 * Keeps a list of perception entries and works out every total from it each time a Total property
 * is read; nothing is cached, so each read runs a fresh LINQ pass over the current list. Entries
 * are grouped by TipoPercepcion: codes 022, 023 and 025 go to separation, 039 and 044 to
 * retirement, and all other codes go to wages. TotalPercepciones adds the three groups.
 */
using System.Linq;
using System.Collections.Generic;

namespace Miratix.Business.Contabilidad.Nomina
{
    public class PercepcionCollection
    {
        public List<PercepcionInfo> Percepciones { get; set; }
        public PercepcionCollection() { Percepciones = new List<PercepcionInfo>(); }
        public decimal CalcularTotalGravado()
        {
            decimal total = Percepciones.Sum(d => d.ImporteGravado);
            return total;
        }
        public decimal CalcularTotalExento()
        {
            decimal total = Percepciones.Sum(d => d.ImporteExento);
            return total;
        }
        public decimal CalcularTotalSueldos()
        {
            // This excludes exactly the five codes the other two groups include, so each entry,
            // including one with a null code, lands in exactly one group. Adding a code to another
            // group means also excluding it here.
            decimal total = Percepciones.Where(p => p.TipoPercepcion != "022" && p.TipoPercepcion != "023" && p.TipoPercepcion != "025" && p.TipoPercepcion != "039" && p.TipoPercepcion != "044").Sum(p => p.ImporteExento + p.ImporteGravado);
            return total;
        }
        public decimal CalcularTotalSeparacionIndemnizacion()
        {
            decimal total = Percepciones.Where(p => p.TipoPercepcion == "022" || p.TipoPercepcion == "023" || p.TipoPercepcion == "025").Sum(p => p.ImporteExento + p.ImporteGravado);
            return total;
        }
        public decimal CalcularTotalJubilacionPensionRetiro()
        {
            decimal total = Percepciones.Where(p => p.TipoPercepcion == "039" || p.TipoPercepcion == "044").Sum(p => p.ImporteExento + p.ImporteGravado);
            return total;
        }
        public decimal CalcularTotalPercepciones()
        {
            // Because the three groups split the list, this equals TotalGravado plus TotalExento.
            // For example, a wage line of 100 gravado plus a 022 line of 50 exento gives 150 both
            // ways.
            decimal total = this.TotalSueldos + this.TotalSeparacionIndemnizacion + this.TotalJubilacionPensionRetiro;
            return total;
        }
        public decimal TotalGravado { get { return CalcularTotalGravado(); } }
        public decimal TotalExento { get { return CalcularTotalExento(); } }
        public decimal TotalSueldos { get { return CalcularTotalSueldos(); } }
        public decimal TotalSeparacionIndemnizacion { get { return CalcularTotalSeparacionIndemnizacion(); } }
        public decimal TotalJubilacionPensionRetiro { get { return CalcularTotalJubilacionPensionRetiro(); } }
        public decimal TotalPercepciones { get { return CalcularTotalPercepciones(); } }
    }
}
