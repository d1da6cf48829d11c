/*
 * Exposes TripulacionInfo documents through DocumentController. Adds an action that returns the
 * detail lines for a new document of a given crew type and branch.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Miratix.Business.Distribucion;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/tripulaciones")]
    public class TripulacionesController : DocumentController<TripulacionInfo, TripulacionDetail, TripulacionService, TripulacionFacade>
    {
        public TripulacionesController()
            :base(new TripulacionFacade())
        { }

        [HttpGet]
        [Route("detail-new-document")]
        public List<TripulacionDetail> DetailNewDocument(string tipoTripulacion, int idSucursal)
        {
            try
            {
                // The inherited Facade is replaced by a new one first, as in the other
                // Distribucion controllers. tipoTripulacion is forwarded as a plain string, and
                // null comes back on failure.
                Facade = new TripulacionFacade();
                var documents = Facade.DetailNewDocument(SessionID, tipoTripulacion, idSucursal);
                return documents;
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
            return null;
        }
    }
}
