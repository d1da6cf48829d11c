/*
 * Exposes equipment history documents at api/equipos-hist using only the inherited document
 * actions over a new EquiposHistoricoFacade.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Administrador;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Mantenimiento
{
    [Route("api/equipos-hist")]
    public sealed class EquiposHistoricoController : DocumentController<EquiposHistoricoInfo, EquiposHistoricoDetail, EquiposHistoricoService, EquiposHistoricoFacade>
    {
        public EquiposHistoricoController() : base(new EquiposHistoricoFacade()) { }

    }
}
