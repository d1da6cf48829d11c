/*
 * Catalog facade for branch records, with every operation inherited from CatalogFacade over a
 * SucursalService.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    public class SucursalFacade : CatalogFacade<SucursalInfo, SucursalService>
    {
        #region Constructors
        public SucursalFacade()
            : base(new SucursalService())
        {
        }
        #endregion
    }
}
