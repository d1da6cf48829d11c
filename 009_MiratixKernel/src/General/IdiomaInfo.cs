using Miratix.Kernel.Business;

namespace Miratix.Kernel.General
{
    /// <summary>
    /// Idioma (catálogo dbo.Idiomas). Escrita desde IdiomasController de 017.
    /// </summary>
    public class IdiomaInfo : CatalogInfo
    {
        public IdiomaInfo() : base()
        {
            Nombre = string.Empty;
        }

        public string Nombre { get; set; }
    }
}
