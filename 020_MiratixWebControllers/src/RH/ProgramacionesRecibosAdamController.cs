/*
 * Adds to the generic ProgramacionReciboAdam document endpoints: generating a schedule from a
 * NominaAdamInfo body, a comparison PDF, cancellation, and a receipt download flow. In that flow a
 * POST starts the download for a schedule, the queue Job for that schedule can be read back, and
 * the produced file is available as a path or as raw bytes. Every added action replaces the
 * inherited Facade with a fresh ProgramacionReciboAdamFacade before calling it. Failures go to
 * HandleException, and the action then returns false or null.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Queue;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/programaciones-recibos-adam")]
    public class ProgramacionesRecibosAdamController : DocumentController<ProgramacionReciboAdamInfo, ProgramacionReciboAdamDetail,
        ProgramacionReciboAdamService, ProgramacionReciboAdamFacade>
    {
        public ProgramacionesRecibosAdamController() : base(new ProgramacionReciboAdamFacade())
        {
        }

        [HttpPost]
        [Route("generar-programacion")]
        public Boolean GenerarProgramacion(Int32 idSucursal, [FromBody] NominaAdamInfo nominaAdam)
        {
            try
            {
                // This assigns the controller's Facade property, not a local variable. Any later
                // code on this controller instance that reads Facade sees this object, not the one
                // passed to the base constructor.
                Facade = new ProgramacionReciboAdamFacade();
                Facade.GenerarProgramacion(SessionID, idSucursal, nominaAdam);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                // The return sits inside the catch, so false can only come from a caught
                // exception.
                return false;
            }
        }

        [HttpGet]
        [Route("generar-comparativo-recibo")]
        public Byte[] GenerarComparativoPDF(String idProgramacion)
        {
            try
            {
                Facade = new ProgramacionReciboAdamFacade();
                return Facade.GenerarComparativoPDF(SessionID, idProgramacion);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpPost]
        [Route("generar-descarga-comprobante")]
        public JsonResult GenerarDescargaComprobantes(String idProgramacion)
        {
            try
            {
                Facade = new ProgramacionReciboAdamFacade();
                // Json wraps whatever the facade returns for the started download. A failure
                // yields a null JsonResult, not a JSON error body.
                return Json(Facade.GenerarDescargaComprobantes(SessionID, idProgramacion));
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("get-task-descarga-comprobante")]
        public Job GetJobDescargaComprobante(String idProgramacion)
        {
            try
            {
                Facade = new ProgramacionReciboAdamFacade();
                // Answers the queue Job linked to this schedule's download. A client can look it
                // up after starting the download and before asking for the file.
                return Facade.GetProgramacionReciboAdmaJob(SessionID, idProgramacion);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// The route text is cancelar-progrmacion, and clients must call that exact path.
        /// </summary>
        [HttpPost]
        [Route("cancelar-progrmacion")]
        public Boolean CancelarProgramacion(String idProgramacion)
        {
            try
            {
                Facade = new ProgramacionReciboAdamFacade();
                Facade.CancelarProgramacion(SessionID, idProgramacion);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }

        [HttpGet]
        [Route("recibos-to-download")]
        public Byte[] GetReciboToDownload(String idProgramacion)
        {
            // Answers the bytes of the file that the schedule's download job made (the one
            // recibos-to-download-path names).
            try
            {
                Facade = new ProgramacionReciboAdamFacade();
                return Facade.GetRecibosToDownload(SessionID, idProgramacion);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
            
        }

        [HttpGet]
        [Route("recibos-to-download-path")]
        public String GetFileToDownload(String idProgramacion)
        {
            try
            {
                Facade = new ProgramacionReciboAdamFacade();
                // Returns only the file's path as a string; recibos-to-download returns its
                // contents.
                return Facade.GetFileToDownload(SessionID, idProgramacion);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

    }
}
