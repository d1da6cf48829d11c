/*
 * Holds a purchasing zone's catalog data for JSON. Under OptOut every public property is
 * serialized unless excluded, and Nombre starts empty, not null.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Compras
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ZonaCompraInfo : CatalogInfo
    {
        public ZonaCompraInfo() : base()
        {
            this.Nombre = string.Empty;
        }

        public string Nombre { get; set; }
        public int IdCuenta { get; set; }
        public int IdRestriccionCosto { get; set; }
    }	
}
