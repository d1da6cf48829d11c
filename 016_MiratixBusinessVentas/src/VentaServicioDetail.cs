/*
 * Extends VentaDetail with a ServicioInfo that Json.NET serializes as Servicio.
 */
using Miratix.Ventas.Schema.Registro;

namespace Miratix.Business.Ventas
{
    public class VentaServicioDetail : VentaDetail
    {
        [Newtonsoft.Json.JsonProperty]
        public ServicioInfo Servicio { get; set; }
    }
}
