/*
 * Catalog row for a form with only the ICatalogItem members and Activo and Estatus; with no
 * constructor, its strings start null.
 */
using Miratix.Kernel.Business;

namespace Miratix.Kernel.BPM
{
    public class FormularioItem : ICatalogItem
    {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public bool Activo { get; set; }
        public string Estatus { get; set; }
    }
}
