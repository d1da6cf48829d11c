/*
 * Adds article-specific data to a received line: article, freight, lot, serial number, expiry and
 * location.
 */
using Miratix.Business.Inventario;
using Newtonsoft.Json;
using System;

namespace Miratix.Business.Compras
{
    public class RecepcionArticuloDetail : RecepcionDetail
    {
        [JsonProperty]
        public ArticuloInfo Articulo { get; internal set; }
        public Decimal Flete { get; set; }
        public Int32 IdLote { get; set; }
        public String NumSerie { get; set; }
        public DateTime FechaCaducidad { get; set; }
        public Int32 IdUbicacion { get; set; }

        public RecepcionArticuloDetail()
        {
            NumSerie = String.Empty;
            Articulo = new ArticuloInfo();
            // Expiry defaults to a fixed early date instead of DateTime.MinValue. IdLote and
            // IdUbicacion stay 0.
            FechaCaducidad = new DateTime(1901, 01, 01);
        }
    }
}
