/*
 * Catalog entry for a brand; the constructor sets Nombre to empty, and IdCuenta keeps its default
 * of zero.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Ventas
{
    [JsonObject(MemberSerialization.OptOut)]
    public class MarcasInfo : CatalogInfo
    {
        public MarcasInfo()
        {
            Nombre = string.Empty;
        }
        
        public string Nombre { get; set; }
        public int IdCuenta { get; set; }
        
    }
}
