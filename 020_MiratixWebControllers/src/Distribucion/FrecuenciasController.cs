/*
 * Extends the frequency catalog at api/distribucion/frecuencias with two area endpoints. One posts
 * a FrecuenciaArea to the facade and reports success as a boolean. The other returns a FileLink
 * for a frequency's KML area.
 */
using Miratix.Business.Distribucion;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/frecuencias")]
    public class FrecuenciasController : CatalogController<FrecuenciaFacade, FrecuenciaService, FrecuenciaInfo>
    {
        public FrecuenciasController() : base(new FrecuenciaFacade()) { }

        [HttpPost]
        [Route("area-from-file")]
        public bool AreaFromFile([FromBody] FrecuenciaArea info)
        {
            try
            {
                var facade = new FrecuenciaFacade();
                facade.AreaFromFile(SessionID, info);
                // true means AreaFromFile completed. Any exception yields false after
                // HandleException, so the response body carries no further detail.
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }

        [HttpGet]
        [Route("area-kml")]
        public FileLink GetAreaKml(int IdFrecuencia)
        {
            try
            {
                FileLink fi = Facade.GetAreaKml(SessionID, IdFrecuencia);
                return fi;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}
