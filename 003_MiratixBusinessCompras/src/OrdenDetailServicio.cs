/*
 * Order line for a service, adding a Servicio object that starts empty and is deserialized through
 * its internal setter.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Compras
{
    public class OrdenDetailServicio : OrdenDetail
    {
        [JsonProperty]
        public ServicioInfo Servicio { get; internal set; }

        public OrdenDetailServicio()
        {
            this.Servicio = new ServicioInfo();
        }
    }
}
