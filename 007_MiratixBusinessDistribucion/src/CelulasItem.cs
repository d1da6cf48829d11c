/*
 * Row type for cell lists that implements ICatalogItem with ID, Codigo, Nombre, Activo and
 * Estatus.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
    public class CelulasItem : ICatalogItem
    {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public bool Activo { get; set; }
        public string Estatus { get; set; }
    }
}
