using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Represents the remote with business description information for "DatasetInfo" Entities.
    /// </summary>
    public class DatasetFacade : CatalogFacade<DatasetInfo, DatasetService>
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public DatasetFacade() : base(new DatasetService()) { }
    }
}
