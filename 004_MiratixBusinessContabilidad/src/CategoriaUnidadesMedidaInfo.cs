/*
 * Catalog entry for a unit-of-measure category holding only a name, which starts empty; opt-out
 * JSON serialization writes every public member.
 */
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Data;

using Newtonsoft.Json;

namespace Miratix.Business.Contabilidad
{
    [JsonObject(MemberSerialization.OptOut)]
    public class CategoriaUnidadesMedidaInfo : CatalogInfo
    {
        public CategoriaUnidadesMedidaInfo()
        {
            Nombre = string.Empty;
        }

        public string Nombre { get; set; }
    }
}
