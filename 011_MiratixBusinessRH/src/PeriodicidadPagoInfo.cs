/*
 * Catalog record for a pay periodicity: a name, a description, a day count and its list of
 * periods.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System.Collections.Generic;

namespace Miratix.Business.RH
{
    public class PeriodicidadPagoInfo : CatalogInfo
    {
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public int Dias { get; set; }
        public List<PeriodoItem> Periodos { get; set; }
       
        public PeriodicidadPagoInfo()
        {
            Nombre = string.Empty;
            Descripcion = string.Empty;
            // Periodos starts empty. PeriodicidadPagoService.GetDetail replaces it with the stored
            // periods, and Update walks it by each period's State.
            Periodos = new List<PeriodoItem>();
        }
    }
}
