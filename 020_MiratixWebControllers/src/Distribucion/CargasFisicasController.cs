/*
 * Adds endpoints for physical loads to a document controller that already gets its common
 * operations from the generic base. Clients list delivery routes for a branch and date range, list
 * the documents of one route, load documents into a load, and then apply or cancel applying the
 * load of a single document. Every one of these actions first replaces the inherited Facade with a
 * new CargaFisicaFacade and then calls it with the session. On any exception, the action hands the
 * error to HandleException and returns the type's default value, which is null.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Miratix.Kernel.BPM;
using Miratix.Business.Distribucion;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribution/cargas-fisicas")]
    public class CargasFisicasController : Web.Controllers.Kernel.DocumentController<CargaFisicaInfo, CargaFisicaDetail, CargaFisicaService, CargaFisicaFacade>
    {
        public CargasFisicasController() : base(new CargaFisicaFacade()) { }

        [HttpGet("get-rutas-reparto")]
        public System.Data.DataTable GetRutasReparto(int idSucursal, DateTimeOffset fechaIni, DateTimeOffset fechaFin, Boolean porCargar) {
            System.Data.DataTable response;

            try 
            {
                // Assigning to Facade changes the controller's shared instance as well as the one
                // used here, so later code on this controller object sees the new facade.
                Facade = new CargaFisicaFacade();
                response = Facade.GetRutasReparto(SessionID, idSucursal, fechaIni, fechaFin, porCargar);
            }
            catch (Exception exception)
            {
                base.HandleException(exception);
                // A failed query yields null rather than an empty table, so clients must check for
                // null before reading rows.
                response = default(System.Data.DataTable);
            }

            return response;
        }

        [HttpGet("get-carga-fisica-doctos")]
        public List<CargaFisicaDetail> GetCargaFisicaDocumentos(int idRutaReparto, DateTimeOffset fechaIni, DateTimeOffset fechaFin, Boolean porCargar)
        {
            List<CargaFisicaDetail> response;

            try
            {
                Facade = new CargaFisicaFacade();
                response = Facade.GetCargaFisicaDocumentos(SessionID, idRutaReparto, fechaIni, fechaFin, porCargar);
            }
            catch (Exception exception)
            {
                base.HandleException(exception);
                response = default(List<CargaFisicaDetail>);
            }

            return response;
        }

        /// <summary>
        /// The body holds the whole load. The facade method is CargarDocumento, in the singular,
        /// and its result is returned as it stands.
        /// </summary>
        [HttpPost("cargar-documentos")]
        public CargaFisicaInfo CargarDocumentos([FromBody]CargaFisicaInfo cargaFisica)
        {
            CargaFisicaInfo response;

            try
            {
                Facade = new CargaFisicaFacade();
                response = Facade.CargarDocumento(SessionID, cargaFisica);
            }
            catch (Exception exception)
            {
                base.HandleException(exception);
                response = default(CargaFisicaInfo);
            }

            return response;
        }

        /// <summary>
        /// idDocumento and origen are not marked FromBody, so they bind from form, route or query
        /// values and not from the request body.
        /// </summary>
        [HttpPost("aplicar-carga-documento")]
        public CargaFisicaInfo AplicarCargaDocumento(string idDocumento, string origen)
        {
            CargaFisicaInfo response;

            try
            {
                Facade = new CargaFisicaFacade();
                response = Facade.AplicarCargaDocumento(SessionID, idDocumento, origen);
            }
            catch (Exception exception)
            {
                base.HandleException(exception);
                response = default(CargaFisicaInfo);
            }

            return response;
        }

        
        /// <summary>
        /// Mirrors AplicarCargaDocumento with the same parameters, but calls the facade's cancel
        /// operation.
        /// </summary>
        [HttpPost("cancelar-aplicar-carga-documento")]
        public CargaFisicaInfo CancelarAplicarCargaDocumento(string idDocumento, string origen)
        {
            CargaFisicaInfo response;

            try
            {
                Facade = new CargaFisicaFacade();
                response = Facade.CancelarAplicarCargaDocumento(SessionID, idDocumento, origen);
            }
            catch (Exception exception)
            {
                base.HandleException(exception);
                response = default(CargaFisicaInfo);
            }

            return response;
        }
       
    }
}
