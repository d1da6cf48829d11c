using Miratix.Kernel.Business;

namespace Miratix.Kernel.General
{
    /// <summary>
    /// Operador (catálogo dbo.Operadores). Escrita desde OperadoresController de 017.
    /// </summary>
    public class OperadorInfo : CatalogInfo
    {
        public OperadorInfo() : base()
        {
            Nombre = string.Empty;
        }

        public string Nombre { get; set; }
    }
}
