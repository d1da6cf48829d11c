/*
 * Expense-type catalog record linking a name to an account and an operation type. GastoTipoItem is
 * the flat list row, with an active flag and a status text.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Compras
{
    [JsonObject(MemberSerialization.OptOut)]
    public class GastoTipoInfo : CatalogInfo
    {
        public GastoTipoInfo()
        {
            Nombre = string.Empty;
        }

        public string Nombre { get; set; }

        public int IdCuenta { get; set; }

        public int IdOperacionTipo { get; set; }

    }

    public class GastoTipoItem : ICatalogItem
    {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public bool Activo { get; set; }
        public string Estatus { get; set; }
    }
}
