/*
 * Supplier price entry for one article in one purchase zone. It records cost and currency, credit
 * and delivery days, an advance percentage, a unit of measure, five discount percentages, a
 * default flag and audit fields.
 */
using Newtonsoft.Json;
using System;

namespace Miratix.Business.Compras
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ProveedorArticulo
    {
        public int IdProveedorArticulo { get; set; }

        public int IdProveedor { get; set; }

        public int IdZonaCompra { get; set; }

        public int IdArticulo { get; set; }

        public int IdDivisa { get; set; }

        public decimal Costo { get; set; }

        public int DiasCredito { get; set; }

        public int DiasEntrega { get; set; }

        public decimal PorcAnticipo { get; set; }

        public int IdUnidadMedida { get; set; }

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

        public ArticuloInfo Articulo { get; set; }

        /// <summary>
        /// Both timestamps take local time at construction, so an instance built for an update
        /// carries fresh dates unless they are overwritten. Articulo starts as an empty
        /// ArticuloInfo rather than null.
        /// </summary>
        public ProveedorArticulo()
        {
            LastUpdate = DateTime.Now;

            CreateDate = DateTime.Now;

            Articulo = new ArticuloInfo();
        }
    }
}
