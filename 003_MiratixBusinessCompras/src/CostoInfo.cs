/*
 * Result of a cost calculation: net and base cost, currency, exchange rate, tax lines and
 * discounts. The read-only totals are recomputed from those members each time they are read.
 */
using System.Collections.Generic;
using System.Linq;
using Miratix.Business.Contabilidad;
using Miratix.Business.Tesoreria;

namespace Miratix.Business.Compras
{
    public class CostoInfo
    {
        public decimal CostoNeto { get; set; }

        public decimal CostoBase { get; set; }

        public DivisaInfo Divisa { get; set; }

        public decimal TipoCambio { get; set; }

        public decimal TotalDescuentos
        {
            // Adds the five discount slots as they stand; with 10, 5, 0, 0, 0 the total is 15.
            get { return Descuentos.Descuento1 + Descuentos.Descuento2 + Descuentos.Descuento3 + Descuentos.Descuento4 + Descuentos.Descuento5; }
        }

        public decimal TotalImpuestosTrasladados { 
            get 
            {
                // Sums Importe over tax lines whose TipoAplicacion is exactly "T". An empty list
                // gives 0, and a null list set from outside makes Where throw.
                return Impuestos.Where(i => i.TipoAplicacion == "T").Sum(i => i.Importe);
            } 
        }

        public decimal TotalImpuestosRetenidos { 
            get 
            {
                // Same sum for lines tagged "R". A tag that differs in case is counted in neither
                // total.
                return Impuestos.Where(i => i.TipoAplicacion == "R").Sum(i => i.Importe);
            } 
        }

        public List<ImpuestoDetailInfo> Impuestos { get; set; }

        public DescuentosInfo Descuentos { get; set; }

        public CostoInfo()
        {
            Impuestos = new List<ImpuestoDetailInfo>();

            Descuentos = new DescuentosInfo();
        }
    }
}
