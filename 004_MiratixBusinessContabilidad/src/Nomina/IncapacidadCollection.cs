/*
 * Holds a receipt's disability entries; the constructor starts the list empty so entries can be
 * added right away, and no total is derived from it.
 */
using System.Collections.Generic;

namespace Miratix.Business.Contabilidad.Nomina
{
    public class IncapacidadCollection
    {
        public List<IncapacidadInfo> Incapacidades { get; set; }
        public IncapacidadCollection() { Incapacidades = new List<IncapacidadInfo>(); }
    }

    public class IncapacidadInfo
    {
        public decimal DiasIncapacidad { get; set; }
        public string TipoIncapacidad { get; set; }
        public decimal ImporteMonetario { get; set; }
    }
}
