using Miratix.Kernel.Business;

namespace Miratix.Kernel.General
{
    /// <summary>
    /// Impresora (catálogo dbo.Impresoras). Escrita desde ImpresorasController de 017.
    /// </summary>
    public class ImpresoraInfo : CatalogInfo
    {
        public ImpresoraInfo() : base()
        {
            Nombre = string.Empty;
        }

        public string Nombre { get; set; }
    }
}
