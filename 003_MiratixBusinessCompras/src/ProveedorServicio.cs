/*
 * Supplier price entry for one service in one purchase zone. It keeps the same terms as
 * ProveedorArticulo but has no unit of measure and no nested service object.
 */
using Newtonsoft.Json;
using System;

namespace Miratix.Business.Compras
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ProveedorServicio
    {
        public int IdProveedorServicio { get; set; }
        public int IdProveedor { get; set; }
        public int IdZonaCompra { get; set; }
        public int IdServicio { get; set; }
        public int IdDivisa { get; set; }
        public decimal Costo { get; set; }
        public int DiasCredito { get; set; }
        public int DiasEntrega { get; set; }
        public decimal PorcAnticipo { get; set; }
        public decimal PorcDescuento1 { get; set; }
        public decimal PorcDescuento2 { get; set; }
        public decimal PorcDescuento3 { get; set; }
        public decimal PorcDescuento4 { get; set; }
        public decimal PorcDescuento5 { get; set; }
        public bool Predeterminado { get; set; }
        public int UserCreate { get; set; }
        public int UserUpdate { get; set; }
        public DateTime LastUpdate { get; set; }
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Stamps both dates with local time at construction. UserCreate and UserUpdate stay 0
        /// until they are set.
        /// </summary>
        public ProveedorServicio()
        {
            LastUpdate = DateTime.Now;
            CreateDate = DateTime.Now;
        }
    }
}
