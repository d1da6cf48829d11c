/*
 * Catalog entry for a discount group, holding its name and account id; the constructor starts them
 * as empty and zero.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Ventas
{
    public class GrupoDescuentoInfo : CatalogInfo
    {
        public GrupoDescuentoInfo()
        {
            this.Nombre = string.Empty;
            this.IdCuenta = 0;
        }
        public string Nombre { get; set; }
        public int IdCuenta { get; set; }
    }
}
