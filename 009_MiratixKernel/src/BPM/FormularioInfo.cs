/*
 * Catalog definition of a form: its name, title, owning document and version, domain field id,
 * width and height. The constructor sets only the name and title, to empty strings.
 */
using Miratix.Kernel.Business;

namespace Miratix.Kernel.BPM
{
    public class FormularioInfo : CatalogInfo
    {
        public FormularioInfo() : base()
        {
            Nombre = string.Empty;
            Titulo = string.Empty;
        }

        public string Nombre { get; set; }
        public int IdDocumento { get; set; }
        public int Version { get; set; }
        public string Titulo { get; set; }
        public int IdCampoDominio { get; set; }
        public int Ancho { get; set; }
        public int Alto { get; set; }
    }
}
