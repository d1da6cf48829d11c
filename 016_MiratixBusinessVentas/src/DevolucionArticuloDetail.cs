/*
 * Extends the return line with the article, unit of measure, freight, lot, serial number and
 * expiry date that an inventory article needs.
 */
using Miratix.Business.Inventario;
using Newtonsoft.Json;
using System;

namespace Miratix.Business.Ventas
{
    public class DevolucionArticuloDetail: DevolucionDetail
    {
        /// <summary>
        /// [JsonProperty] lets Newtonsoft.Json fill this internal setter during deserialization,
        /// while code outside the assembly cannot assign it.
        /// </summary>
        [JsonProperty]
        public ArticuloInfo Articulo { get; internal set; }
        public int IdUnidadMedida { get; set; }
        public decimal Flete { get; set; }

        [JsonProperty]
        public UnidadMedidaInfo UnidadMedida { get; internal set; }
        public int IdLote { get; set; }

        public string NumeroSerie { get; set; }
        public DateTimeOffset FechaCaducidad { get; set; }
        public DevolucionArticuloDetail()
        {
            NumeroSerie = string.Empty;
        }
    }
}
