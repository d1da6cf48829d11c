/*
 * Sale line for an article that adds lot, serial number, expiry date and per-line freight to the
 * base sale line; the constructor leaves NumeroSerie empty and Articulo non-null.
 */
using Miratix.Business.Inventario;
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System;
namespace Miratix.Business.Ventas
{
    public class VentaArticuloDetail : VentaDetail
    {
        [JsonProperty]
        public ArticuloInfo Articulo { get; internal set; }
        public decimal Flete { get; set; }
        public int IdLote { get; set; }
        public String NumeroSerie { get; set; }
        public DateTimeOffset FechaCaducidad { get; set; }
        public VentaArticuloDetail()
        {
            this.NumeroSerie = String.Empty;
            this.Articulo = new ArticuloInfo();
        }
    }
}
