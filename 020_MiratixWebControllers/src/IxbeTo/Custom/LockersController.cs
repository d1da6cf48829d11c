using Miratix.Business.IxbeTo.Custom;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using IxbeTo.Custom.Lockers;
using IxbeTo.Custom.Lockers.Services;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.IxbeTo.Custom
{
    /// <summary>
    /// Lockers catalogue. Its facade and service are named with global:: so they resolve to the
    /// IxbeTo.Custom.Lockers namespace and not to a name under this controller's namespace.
    /// </summary>
    [Route("api/ixbeto.custom/lockers")]
    public class LockersController : CatalogController<global::IxbeTo.Custom.Lockers.LockerFacade, global::IxbeTo.Custom.Lockers.Services.LockerService, LockerInfo>
    {
        public LockersController() :base(new global::IxbeTo.Custom.Lockers.LockerFacade()) { }
    }
}
