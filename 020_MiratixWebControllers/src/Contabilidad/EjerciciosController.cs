/*
 * Exposes fiscal years (ejercicios) as documents through the generic DocumentController, adding no
 * actions beyond the inherited ones.
 */
using Miratix.Kernel.Business;
using Miratix.Business.Contabilidad;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;


namespace Miratix.Web.Controllers.Contabilidad
{
    [Route("api/contabilidad/ejercicios")]
    public class EjerciciosController : DocumentController <EjercicioInfo, EjercicioDetail, EjercicioService, EjercicioFacade>
    {
        public EjerciciosController() : base(new EjercicioFacade())
        { }
    }
}
