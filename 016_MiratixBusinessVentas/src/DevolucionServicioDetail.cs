/*
 * Return line that carries a service, serialized through the JsonProperty on Servicio.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Ventas
{
    public class DevolucionServicioDetail : DevolucionDetail
    {
        [JsonProperty]
        public ServicioInfo Servicio { get; set; }
        public DevolucionServicioDetail()
        {

        }
    }
}
