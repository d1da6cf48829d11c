/*
 * Header holding MovimientoDetail lines plus Almacen, Concepto and Total.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Tests
{
    public class MovimientoInfo : DocumentInfo<MovimientoDetail>
    {
        public string Almacen { get; set; }

        public string Concepto { get; set; }

        /// <summary>
        /// Lets Json.NET fill Total despite its internal setter.
        /// </summary>
        [JsonProperty]
        public decimal Total { get; internal set; }
    }
}
