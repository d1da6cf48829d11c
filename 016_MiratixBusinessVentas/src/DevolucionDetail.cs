/*
 * Holds the fields shared by every return line: article or service ids, code, description,
 * quantities, unit price, serial, discounts and tax details.
 */
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Business.Credito;
using Miratix.Business.Contabilidad;

namespace Miratix.Business.Ventas
{
    /// <summary>
    /// Modela el detalle de una devolucion
    /// </summary>
    public class DevolucionDetail : DocumentDetail
    {
        public int IdArticulo { get; set; }
        public int IdServicio { get; set; }
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public decimal Cantidad { get; set; }
        public decimal CantidadRef { get; set; }
        public decimal PrecioUnitario { get; set; }
        public string NumSerie { get; set; }
        public DescuentosInfo Descuentos { get; set; }
        public List<ImpuestoDetailInfo> Impuestos { get; set; }

        /// <summary>
        /// Strings start empty and the tax list and discounts object are created, so a new line can
        /// be read or appended to without null checks.
        /// </summary>
        public DevolucionDetail()
        {
            this.Descripcion = string.Empty;
            this.Codigo = string.Empty;
            this.NumSerie = string.Empty;
            this.Impuestos = new List<ImpuestoDetailInfo>();
            this.Descuentos = new  DescuentosInfo();
        }

    }

}
