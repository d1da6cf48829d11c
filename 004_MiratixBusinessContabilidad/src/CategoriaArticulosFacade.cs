using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Represents the remote with business description information for "CategoriaArticulosInfo" Entities.
    /// </summary>
    public class CategoriaArticulosFacade : CatalogFacade<CategoriaArticulosInfo, CategoriaArticulosService>
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public CategoriaArticulosFacade() : base(new CategoriaArticulosService()) { }

    }
}
