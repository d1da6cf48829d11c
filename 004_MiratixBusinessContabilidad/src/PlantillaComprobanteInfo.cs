/*
 * Two records for comprobante templates. PlantillaComprobanteInfo is a catalog entry with a name,
 * a URL and a Guid template id that starts as Guid.Empty. PlantillaExtensionInfo is a plain row
 * that ties an Extension and a Path to a template by IdPlantillaComprobante.
 */
using System;

using Newtonsoft.Json;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{

    public class PlantillaExtensionInfo
    {
        public int IdPlantillaExtension { get; set; }
        public int IdPlantillaComprobante { get; set; }
        public string Extension { get; set; }
        public string Path { get; set; }

        public PlantillaExtensionInfo()
        {
            Extension = string.Empty;
            Path = string.Empty;
        }
    }

    [JsonObject(MemberSerialization.OptOut)]
    public class PlantillaComprobanteInfo : CatalogInfo
    {
        public PlantillaComprobanteInfo()
        {
            Nombre = string.Empty;
            Plantilla = Guid.Empty;
            Url = string.Empty;
        }

        public string Nombre { get; set; }
        public Guid Plantilla { get; set; }
        public string Url { get; set; }       
    }
}
