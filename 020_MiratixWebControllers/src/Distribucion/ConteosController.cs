/*
 * Handles count documents for delivery routes under api/distribucion/conteos on top of the generic
 * document controller. Most actions build a local ConteoFacade per request and call it with the
 * session id. EnqueueConteo reassigns the inherited Facade, and ToPdf uses it as is. Error results
 * differ by action: the document loader returns an empty list and IsRutaProcesada returns false.
 * The close actions report success as true or false, and the rest return null if HandleException
 * returns.
 */
using Miratix.Business.Distribucion;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/conteos")]
    public class ConteosController : DocumentController<ConteoInfo, ConteoDetail, ConteoService, ConteoFacade>
    {
        public ConteosController() : base(new ConteoFacade()) { }

        [HttpGet]
        [Route("load-documentos-conteo")]
        public List<ConteoDocumento> LoadDocumentosConteo(int idRutaReparto, DateTime fecha, int idEmpresa)
        {
            // The list starts empty, so a failed load yields [] instead of null.
            List<ConteoDocumento> lcd = new List<ConteoDocumento>();
            try
            {
                ConteoFacade facade = new ConteoFacade();
                lcd = facade.LoadDocumentosConteo(SessionID, idRutaReparto, fecha, idEmpresa);
            }
            catch (Exception ex)
            {
                HandleException("Mensaje de error", ex);
            }
            return lcd;
        }

        [HttpGet]
        [Route("ruta-procesada")]
        public bool IsRutaProcesada(int idRutaReparto, DateTime fechaCobro) 
        {            
            // This defaults to false, so an error reaches the client the same way as an
            // unprocessed route.
            bool b = false;
            try
            {
                ConteoFacade facade = new ConteoFacade();
                b = facade.IsRutaProcesada(SessionID, idRutaReparto, fechaCobro);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                
            }
            return b;
        }
        [HttpPost]
        [Route("to-conteo-detail")]
        public List<ConteoDetail> ToConteoDetail([FromBody]List<ConteoDocumento> conteoDocumentos)
        {
            List<ConteoDetail> l = new List<ConteoDetail>();
            try
            {
                ConteoFacade facade = new ConteoFacade();
                l = facade.ToConteoDetail(SessionID, conteoDocumentos);
                // The result is returned inside the try, so a failure returns null instead of the
                // empty list assigned above.
                return l;
            }
            catch (Exception ex)
            {            
                HandleException(ex);
                return null;
            }
        }
        [HttpPost]
        [Route("cerrar")]
        public bool Cerrar(DateTime fecha, int idSucursal)
        {
            try
            {
                ConteoFacade ac = new ConteoFacade();
                ac.CerrarConteo(SessionID, fecha, idSucursal);
                // The action returns true only once CerrarConteo returns without throwing; the
                // facade gives no other result.
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }
        [HttpPost]
        [Route("cancelar-cierre")]
        public bool CancelarCierre(DateTime fecha, int idSucursal)
        {
            try
            {
                ConteoFacade ac = new ConteoFacade();
                ac.CancelarCierre(SessionID, fecha, idSucursal);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }
        [HttpPost("enqueue-conteo")]
        public ConteoInfo EnqueueConteo([FromBodyAttribute] ConteoInfo conteo)
        {
            try
            {
                // Replaces the inherited Facade with a fresh instance before enqueuing.
                Facade = new ConteoFacade();
                return Facade.EnqueueConteo(SessionID, conteo);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
        [HttpPost]
        [Route("to-pdf")]
        public byte[] ToPdf([FromBody]ConteoInfo conteo)
        {
            try
            {
                // Unlike most actions here, this one calls the inherited Facade without creating a
                // new one. It returns the PDF bytes as the facade produces them.
                return Facade.ToPdf(SessionID, conteo);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}
