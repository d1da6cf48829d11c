/*
 * Registers the visit-frequency catalog at api/distribucion/frecuencias-visita using only the
 * inherited catalog actions with a new FrecuenciaVisitaFacade.
 */
using Miratix.Business.Distribucion;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/frecuencias-visita")]
    public class FrecuenciasVisitaController : CatalogController<FrecuenciaVisitaFacade, FrecuenciaVisitaService, FrecuenciaVisitaInfo>
    {        
        public FrecuenciasVisitaController() : base(new FrecuenciaVisitaFacade()) { }
    }
}
