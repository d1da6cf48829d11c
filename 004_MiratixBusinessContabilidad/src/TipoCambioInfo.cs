/*
 * Exchange-rate row for one company, from an origin currency id to a destination currency id, with
 * purchase, sale and other prices; it derives from TrackableItem, not CatalogInfo.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class  TipoCambioInfo : TrackableItem
    {
        public TipoCambioInfo() 
        {
        }

        public int IdEmpresa { get; set; }

        public int IdDivisaOrigen { get; set; }

        public int IdDivisaDestino { get; set; }

        public decimal PrecioCompra { get; set; }

        public decimal PrecioVenta { get; set; }
       
        public decimal PrecioOtro { get; set; }
    }
}
