/*
 * Holds product lines as plain data: ProductoCollection wraps a public list of ProductoInfo items,
 * and each item carries quantities, unit value, discount, tax fields and a reference object, none
 * of which is computed or checked here.
 */
using System.Collections.Generic;

namespace Miratix.Business.Contabilidad.AMECE
{
    public class ProductoCollection
    {
        public List<ProductoInfo> Productos = new List<ProductoInfo>();

        /// <summary>
        /// Reads the list's count each time it is asked, so items added to or removed from
        /// Productos directly show up at once.
        /// </summary>
        public int Cantidad
        {
            get { return Productos.Count; }
        }
    }

    public class ProductoInfo
    {
        public string EAN { get; set; }
        public string Descripcion { get; set; }

        public decimal Cantidad { get; set; }
        public decimal CantidadConsumo { get; set; }
        public decimal ValorUnitario { get; set; }
        
        public decimal Descuento { get; set; }
        
        public decimal PorcentajeIVA { get; set; }
        public string TasaCategoria { get; set; }
        public decimal MontoImpuesto { get; set; }

        public ReferenciaAditionalIdentificationInfo Referenciadentification { get; set; }

    }
}
