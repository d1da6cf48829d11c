/*
 * Exposes locker catalog operations through the generic catalog facade, backed by a LockerService
 * built with its internal parameterless constructor.
 */
using Miratix.Business.IxbeTo.Custom;
using IxbeTo.Custom.Lockers.Services;
using Miratix.Kernel.Business;

namespace IxbeTo.Custom.Lockers
{
    public class LockerFacade : CatalogFacade<LockerInfo, LockerService>
    {
        #region Constructor

        public LockerFacade()
            : base(new LockerService())
        { }

        #endregion
    }
}
