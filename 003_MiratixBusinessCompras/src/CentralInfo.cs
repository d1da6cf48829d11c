/*
 * A catalog record, serialized with Json.NET OptOut, that pairs a Nombre with five integer ids;
 * the constructor only defaults Nombre to an empty string.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Compras {
    [JsonObject(MemberSerialization.OptOut)]
    public class CentralInfo : CatalogInfo {
        public CentralInfo() {
            this.Nombre = string.Empty;
        }

        public string Nombre { get; set; }
        public int IdZonaCompra { get; set; }
        public int IdCaja { get; set; }
        public int IdRemitente { get; set; }
        public int IdOperador { get; set; }
        public int IdCuenta { get; set; }
    }
}
