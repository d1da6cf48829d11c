/*
 * Exposes one POST endpoint that passes a survey document instance from the request body, together
 * with the caller's session, to EncuestaFacade for saving, and returns the instance the facade
 * hands back.
 */
using Miratix.Web.Controllers.Kernel;
using FensaLin.Custom.Geomarketing;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.BPM;
using System;

namespace Miratix.Web.Controllers.Accounting
{
    [Route("api/custom/zalteza/geomarketing/encuesta")]
    public class EncuestaController : BaseController
    {
        /// <summary>
        /// Guarda la instancia de documento de la encuesta
        /// </summary>
        /// <param name="instance">Información a ingresar</param>
        /// <returns></returns>
        [HttpPost("save-instance-json-encuesta")]
        public DocumentInstance SaveInstanceJsonEncuesta([FromBody]DocumentInstance instance)
        {
            try
            {
                // A new facade is built on each call, so nothing is shared between requests
                // through it.
                var facade = new EncuestaFacade();

                var outInstance = facade.SaveInstanceJsonAppEncuesta(SessionID, instance);
                return outInstance;
            }
            catch (Exception exception)
            {
                base.HandleException(exception);
                // Null is returned if HandleException returns normally, so a client must treat a
                // null body as a failed save.
                return null;
            }
        }
    }
}
