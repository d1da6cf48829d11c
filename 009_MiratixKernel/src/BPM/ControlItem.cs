/*
 * Catalog row for a kind of control: the ICatalogItem members plus Tag. There is no constructor,
 * so its strings start null.
 */
using Miratix.Kernel.Business;

namespace Miratix.Kernel.BPM
{
    public class ControlItem : ICatalogItem
    {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public string Tag { get; set; }
        public bool Activo { get; set; }
        public string Estatus { get; set; }
    }
}
