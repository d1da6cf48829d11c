/*
 * Registers the spare-parts catalog at api/mantenimiento/refacciones using only the inherited
 * catalog actions over a new RefaccionesFacade.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Mantenimiento
{
    [Route("api/mantenimiento/refacciones")]
    public sealed class RefaccionesController : CatalogController<RefaccionesFacade, RefaccionesService, RefaccionesInfo>
    {
        public RefaccionesController() : base(new RefaccionesFacade()){ }
    }
}
