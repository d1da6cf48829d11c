/*
 * Catalog list row for a human settlement, holding its id, code, name, postal code, active flag
 * and status text.
 */
using Miratix.Kernel.Business;

namespace Miratix.Kernel.General
{
    public class AsentamientoHumanoItem : ICatalogItem
    {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public string CodigoPostal { get; set; }
        public bool Activo { get; set; }
        public string Estatus { get; set; }
    }
}
