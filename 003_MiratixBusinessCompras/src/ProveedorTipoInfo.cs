/*
 * Supplier-type catalog record pairing a name with an account; Nombre starts null.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Compras
{
    public class ProveedorTipoInfo : CatalogInfo
    {
        public string Nombre { get; set; }

        public int IdCuenta { get; set; }
    }
}
