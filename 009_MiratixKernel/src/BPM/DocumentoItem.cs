/*
 * Catalog row for a document: the ICatalogItem members plus Version and FiltroPeriodo. There is no
 * constructor, so its strings start null.
 */
using Miratix.Kernel.Business;

namespace Miratix.Kernel.BPM
{
    public class DocumentoItem : ICatalogItem
    {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public int Version { get; set; }
        public bool FiltroPeriodo { get; set; }
        public bool Activo { get; set; }
        public string Estatus { get; set; }
    }
}
