/*
 * Exposes receptions as documents under a fixed route. It adds a save action that turns raw JSON
 * into a RecepcionInfo through the facade, then stores and activates it, and an action that
 * produces a PDF file link for a reception.
 */
using Miratix.Business.Compras;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Search;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using System;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/recepciones")]
    public class RecepcionesController : DocumentController<RecepcionInfo, RecepcionDetail, RecepcionService, RecepcionFacade>
    {
        public RecepcionesController() : base(new RecepcionFacade())
        {
        }

        #region Actions

        /// <summary>
        /// The body stays a JObject and the facade deserializes it with the session, so model
        /// binding never builds the RecepcionInfo; the saved and activated reception is returned,
        /// null on failure.
        /// </summary>
        [HttpPost]
        [Route("save")]
        public RecepcionInfo Save([FromBody]JObject recepcionJson)
        {
            try
            {
                RecepcionInfo recepcion = Facade.Deserialize(SessionID, recepcionJson);
                return Facade.SaveAndActive(SessionID, recepcion);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// The reception ID arrives as a string and goes to the facade unchanged; the result is a
        /// FileLink, or null after a failure.
        /// </summary>
        [HttpGet]
        [Route("pdf-recepcion")]
        public FileLink GenerarPdfRecepcion(string idRecepcion)
        {
            try
            {                
                return Facade.GenerarPdf(SessionID, idRecepcion);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        #endregion
    }
}
