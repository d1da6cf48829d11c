/*
 * Serves collection documents under api/distribucion/cobranzas, extending the generic document
 * controller. Each of its three actions replaces the inherited Facade with a new CobranzaFacade
 * before calling it with the session id. Each returns null if HandleException returns after a
 * failure.
 */
using Miratix.Business.Distribucion;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/cobranzas")]
    public class CobranzasController : DocumentController<CobranzaInfo, CobranzaDetail, CobranzaService, CobranzaFacade>
    {
        public CobranzasController() : base(new CobranzaFacade()) { }

        [HttpGet("get-rutas-reparto")]
        public System.Data.DataTable GetRutasReparto(int idSucursal, DateTime fecha)
        {
            try
            {
                // Facade is reassigned on every call, so the call runs on a fresh instance rather
                // than the one created in the constructor. The other two actions do the same.
                Facade = new CobranzaFacade();
                return Facade.GetRutasReparto(SessionID, idSucursal, fecha);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
        [HttpGet("get-cobranza-docto")]
        public CobranzaInfo GetCobranzaDocumento(int idRutaReparto, DateTime fecha)
        {
            try
            {
                Facade = new CobranzaFacade();
                return Facade.GetCobranzaDocumento(SessionID, idRutaReparto, fecha);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
        [HttpPost("enqueue-cobranza")]
        public CobranzaInfo EnqueueCobranza([FromBodyAttribute] CobranzaInfo cobranza)
        {
            try
            {
                Facade = new CobranzaFacade();
                return Facade.EnqueueCobranza(SessionID, cobranza);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}
