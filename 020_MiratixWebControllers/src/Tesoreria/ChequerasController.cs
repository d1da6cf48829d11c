/*
 * Exposes the CatalogController endpoints for chequeras under api/tesoreria/chequeras, backed by a
 * new ChequeraFacade; it declares no actions of its own.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Web.Controllers.Kernel;
using Miratix.Business.Tesoreria;

namespace Miratix.Web.Controllers.Tesoreria
{
    [Route("api/tesoreria/chequeras")]
    public class ChequerasController : CatalogController<ChequeraFacade, ChequeraService, ChequeraInfo>
    {
        public ChequerasController()
            : base(new ChequeraFacade())
        {
        }
    }
}
