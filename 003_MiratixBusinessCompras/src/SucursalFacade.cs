/*
 * Binds SucursalInfo to SucursalService through CatalogFacade and adds no members of its own.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;

namespace Miratix.Business.Compras
{
    public class SucursalFacade : CatalogFacade<SucursalInfo, SucursalService>
    {
        public SucursalFacade()
            : base(new SucursalService())
        { }
    }
}
