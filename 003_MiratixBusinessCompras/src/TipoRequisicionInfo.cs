/*
 * Requisition-type catalog record linking a name to an account; the name starts as an empty
 * string.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Compras
{
    [JsonObject(MemberSerialization.OptOut)]
    public class TipoRequisicionInfo : CatalogInfo
    {
        public TipoRequisicionInfo()
        {
            Nombre = string.Empty;
        }

        public string Nombre { get; set; }

        public int IdCuenta { get; set; }

    }
}
