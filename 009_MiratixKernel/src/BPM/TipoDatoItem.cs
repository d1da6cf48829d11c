/*
 * Catalog row for a data type: the ICatalogItem members plus Tag. CampoItem holds one as its
 * TipoDato.
 */
using Miratix.Kernel.Business;

namespace Miratix.Kernel.BPM
{
    public class TipoDatoItem : ICatalogItem
    {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public string Tag { get; set; }
        public bool Activo { get; set; }
        public string Estatus { get; set; }
    }
}
