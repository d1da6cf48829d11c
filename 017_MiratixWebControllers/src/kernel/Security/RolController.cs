/*
 * Exposes the roles catalog at api/kernel/security/roles with only the inherited CatalogController
 * actions.
 */
using Miratix.Kernel.Security;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Kernel.Security
{
    [Route("api/kernel/security/roles")]
    public class RolController : CatalogController<RolFacade, RolService, RolInfo>
    {
        public RolController() : base(new RolFacade()) { }
    }
}
