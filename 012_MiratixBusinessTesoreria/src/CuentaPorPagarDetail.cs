/*
 * Represents one line of a payable document, extending DocumentDetail with a concept, account,
 * quantity, unit cost, flow id, discounts and a list of taxes.
 */
namespace Miratix.Business.Tesoreria
{
    using Miratix.Business.Contabilidad;
    using Miratix.Kernel.Business;
    using System.Collections.Generic;

    public class CuentaPorPagarDetail : DocumentDetail
    {
        public int IdConcepto { get; set; }
        public string CodigoConcepto { get; set; }
        public string DescripcionConcepto { get; set; }
        public int IdCuenta { get; set; }
        public decimal Cantidad { get; set; }
        public decimal CostoUnitario { get; set; }
        public int IdFlujo { get; set; }
        public DescuentosInfo Descuentos { get; set; }
        public List<ImpuestoDetailInfo> Impuestos { get; set; }

        /// <summary>
        /// Sets the strings to empty and creates the discount object and the tax list. This lets
        /// CuentaPorPagarInfo read d.Descuentos.Total and iterate d.Impuestos without null checks.
        /// </summary>
        public CuentaPorPagarDetail()
        {
            this.CodigoConcepto = string.Empty;
            this.DescripcionConcepto = string.Empty;
            this.Impuestos = new List<ImpuestoDetailInfo>();
            this.Descuentos = new DescuentosInfo();
        }
    }
}
