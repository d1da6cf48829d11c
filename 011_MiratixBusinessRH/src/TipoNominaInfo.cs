/*
 * Holds a payroll type's name, description, company, pay-frequency id and the list of concepts
 * attached to it.
 */
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Defines a plain-object that represents a <see cref="TipoNominaInfo"/> instances.
    /// </summary>
    public class TipoNominaInfo : CatalogInfo
    {
        public TipoNominaInfo()
        {
            Nombre = string.Empty;
            Descripcion = string.Empty;
            // Starting with an empty list means callers can iterate Conceptos without a null
            // check.
            Conceptos = new List<TipoNominaConceptoItem>();
        }

        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public int IdCompania { get; set; }
        public int IdPeriodicidadPago { get; set; }
        public List<TipoNominaConceptoItem> Conceptos { get; set; }
    }

    /// <summary>
    /// One concept row; its change state comes from TrackableItem.
    /// </summary>
    public class TipoNominaConceptoItem : TrackableItem
    {
        public int ID { get; set; }
        public int IdConcepto { get; set; }
        public string Codigo { get; set; }
        public string Concepto { get; set; }
    }
}
