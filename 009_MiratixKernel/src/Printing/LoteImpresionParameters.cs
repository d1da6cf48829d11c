/*
 * Abstract base for the input to LoteImpresionFacade.Create.
 */
using Newtonsoft.Json;

namespace Miratix.Kernel.Printing
{
    public abstract class LoteImpresionParameters
    {
        /// <summary>
        /// JsonProperty lets Json.NET set IdLoteImpresion during deserialization even though its
        /// setter is internal.
        /// </summary>
        [JsonProperty]
        public int IdLoteImpresion { get; internal set; }
        public int IdEmpresa { get; set; }
        public int IdSucursal { get; set; }
        public string Referencia { get; set; }
    }
}
