/*
 * Holds a gross amount with its currency and discounts. Only Descuentos is created up front, so
 * Divisa stays null until it is assigned.
 */
using Miratix.Business.Contabilidad;
using Miratix.Business.Tesoreria;

namespace Miratix.Business.Compras
{
    public class CostoBrutoInfo
    {
        public decimal Importe { get; set; }

        public DivisaInfo Divisa { get; set; }

        public DescuentosInfo Descuentos { get; set; }

        public CostoBrutoInfo()
        {
            Descuentos = new DescuentosInfo();
        }
    }
}
