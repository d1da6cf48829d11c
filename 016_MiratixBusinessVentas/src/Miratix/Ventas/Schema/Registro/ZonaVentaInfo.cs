/*
 * Catalog record for a sales zone with a name and an account Id, initialized non-null.
 */
using Miratix.Kernel.Business;

namespace Miratix.Ventas.Schema.Registro
{
    public class ZonaVentaInfo : CatalogInfo
    {
        public ZonaVentaInfo()
        { 
            Nombre = string.Empty; 
        }
          
        public string Nombre { get; set; }

        public int IdCuenta { get; set; } 

    }

}
