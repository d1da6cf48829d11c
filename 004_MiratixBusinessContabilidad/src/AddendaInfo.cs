/*
 * Catalog entry holding only a name, which starts empty; Json.NET's opt-out mode serializes every
 * public member.
 */
using Miratix.Kernel;
using Miratix.Kernel.Business;

using Newtonsoft.Json;

namespace Miratix.Business.Contabilidad
{
    [JsonObject(MemberSerialization.OptOut)]
    public class AddendaInfo : CatalogInfo
    {
        public AddendaInfo()
        {
            Nombre = string.Empty;
        }

        public string Nombre { get; set; }
    }
}
