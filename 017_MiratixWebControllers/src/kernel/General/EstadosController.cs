/*
 * Exposes the states catalog at api/kernel/general/estados using only the actions inherited from
 * CatalogController over EstadoFacade.
 */
using Miratix.Kernel.General;
using Miratix.Web.Controllers;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Kernel.General
{
    [Route("api/kernel/general/estados")]
    public class EstadosController : CatalogController<EstadoFacade, EstadoService, EstadoInfo>
    {
        public EstadosController() : base(new EstadoFacade()) { }
    }
}
