using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Represents the remote with business description information for "BancoInfo" Entities.
    /// </summary>
    public class BancoFacade : CatalogFacade<BancoInfo, BancoService>
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public BancoFacade() : base(new BancoService()) { }
	}	
}
