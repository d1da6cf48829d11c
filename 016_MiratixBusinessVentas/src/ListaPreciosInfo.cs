/*
 * Catalog entry for a price list with a name and account id, initialised to empty and zero.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Ventas
{
    public class ListaPreciosInfo : CatalogInfo
    {
        public ListaPreciosInfo()
        {
            Nombre = string.Empty;
            IdCuenta = 0;
        }
        public string Nombre { get;  set; }
        public int IdCuenta { get; set; }
    }
}
