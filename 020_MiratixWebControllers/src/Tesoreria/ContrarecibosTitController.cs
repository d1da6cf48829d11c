/*
 * Maps the generic DocumentController endpoints for contrarecibos, with ContrareciboInfo headers
 * and ContrareciboDetail lines, to api/tesoreria/contrarecibos-tit using a new ContrareciboFacade.
 */
using Miratix.Business.Tesoreria;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Web.Controllers.Tesoreria
{
    [Route("api/tesoreria/contrarecibos-tit")]
    public class ContrarecibosTitController : DocumentController<ContrareciboInfo, ContrareciboDetail, ContrareciboService, ContrareciboFacade>
    {

        public ContrarecibosTitController()
            : base(new ContrareciboFacade()) { }

    }
}
