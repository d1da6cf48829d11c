/*
 * Catalog list row for a postal code, holding its id, code, name, state id, active flag and status
 * text.
 */
using Miratix.Kernel.Business;

namespace Miratix.Kernel.General
{
    public class CodigoPostalItem : ICatalogItem
    {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public int IdEstado { get; set; }
        public bool Activo { get; set; }
        public string Estatus { get; set; }
    }
}
