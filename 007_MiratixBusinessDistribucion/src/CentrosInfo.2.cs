/*
 * Holds one Centros catalog record: Nombre, the inventory and warehouse IDs, IdCuenta and a
 * location stored as float Latitud and Longigud.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
    public class CentrosInfo : CatalogInfo
    {
        public CentrosInfo()
            : base()
        {
        }

        public string Nombre { get; set; }
        public int IdAreaInventario { get; set; }
        public int IdAlmacenProducto { get; set; }
        public int IdAlmacenTarimas { get; set; }
        public float Latitud { get; set; }
        public float Longigud { get; set; }
        public int IdCuenta { get; set; }
    }
}
