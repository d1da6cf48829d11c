/*
 * Exposes the inherited catalog actions for terminals under api/ventas/terminales, backed by a
 * TerminalFacade.
 */
using Microsoft.AspNetCore.Mvc;

using Miratix.Web.Controllers.Kernel;

using Miratix.Business.Ventas;

namespace Miratix.Web.Controllers.Ventas
{
    [Route("api/ventas/terminales")]
    public class TerminalesController : CatalogController<TerminalFacade, TerminalService, TerminalInfo>
    {
        public TerminalesController() : base(new TerminalFacade()) { }  
    }
}
