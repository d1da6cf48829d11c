/*
 * Catalog definition of a document: its name, schema, business class, assembly id, version and
 * FiltroPeriodo flag. Esquema and Version are protected internal, so only this class, its
 * subclasses or code in this assembly can set them.
 */
using Miratix.Kernel.Business;

namespace Miratix.Kernel.BPM
{
    public class DocumentoInfo : CatalogInfo
    {
        public string Nombre { get; set; }
        public string Esquema { get; protected internal set; }
        public int Version { get; protected internal set; }
        public string ClaseBusiness { get; set; }
        public int IdEnsamblado { get; set; }
        public bool FiltroPeriodo { get; set; }

        public DocumentoInfo() : base()
        {
            Nombre = string.Empty;
            Esquema = string.Empty;
            ClaseBusiness = string.Empty;
        }
    }
}
