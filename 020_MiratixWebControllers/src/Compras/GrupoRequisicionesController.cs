/*
 * Binds the GrupoRequisiciones document type to its route; all endpoints come from
 * DocumentController, which this class only supplies with a new GrupoRequisicionesFacade.
 */
using Miratix.Business.Compras;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/grupo-requisiciones")]
    public class GrupoRequisicionesController : DocumentController<GrupoRequisicionesInfo, GrupoRequisicionesDetail, GrupoRequisicionesService, GrupoRequisicionesFacade>
    {
        public GrupoRequisicionesController() : base(new GrupoRequisicionesFacade())
        {

        }

    }
}
