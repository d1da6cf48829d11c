using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Represents the remote with business description information for "CategoriaUnidadesMedidaInfo" Entities.
    /// </summary>
    public class CategoriaUnidadesMedidaFacade : CatalogFacade<CategoriaUnidadesMedidaInfo, CategoriaUnidadesMedidaService>
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public CategoriaUnidadesMedidaFacade() : base(new CategoriaUnidadesMedidaService()) { }
	}	
}
