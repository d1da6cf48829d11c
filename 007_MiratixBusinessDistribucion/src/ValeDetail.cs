/*
 * One line of a vale document. It holds product, unit of measure, quantity and balance, unit
 * price, lot, serial number and expiry date, together with the line's tax list, discounts and
 * product details.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Business.Inventario;
using Miratix.Business.Contabilidad;
namespace Miratix.Business.Distribucion {
    public class ValeDetail: DocumentDetail {
        #region Properties
        public int IdProducto { get; set; }
        public int IdUnidadMedida { get; set; }
        public decimal Cantidad { get; set; }
        public decimal Saldo { get; set; }
        public decimal PrecioUnitario { get; set; }
        public int IdLote { get; set; }
        public string NumSerie { get; set; }
        public DateTime FechaCaducidad { get; set; }
        public List<Miratix.Business.Contabilidad.ImpuestoDetailInfo> Impuestos { get; set; }
        public DescuentosInfo Descuentos { get; set; }
        public ProductosInfo Producto { get; internal set; }

        /// <summary>
        /// Every reference member and the expiry date get a value here, so a new line has no null
        /// list or object. FechaCaducidad is set to a fixed date instead of default(DateTime).
        /// Producto can only be replaced from within this assembly, because its setter is internal.
        /// </summary>
        public ValeDetail()
        {
            NumSerie = string.Empty;
            FechaCaducidad = new DateTime(1900, 1, 1, 0, 0, 0);
            Producto = new ProductosInfo();
            Impuestos = new List<Miratix.Business.Contabilidad.ImpuestoDetailInfo>();
            Descuentos = new DescuentosInfo();
        }
        #endregion
    }
}
