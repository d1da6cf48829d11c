/*
 * Role catalog record with a name and a URL, both starting as empty strings; Json.NET serializes
 * every public member unless one opts out.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Kernel.Security
{
    [JsonObject(MemberSerialization.OptOut)]
    public class RolInfo : CatalogInfo
    {
        public string Nombre { get; set; }
        public string Url { get; set; }
        public RolInfo()
        {
            Nombre = string.Empty;
            Url = string.Empty;
        }
    }
}
