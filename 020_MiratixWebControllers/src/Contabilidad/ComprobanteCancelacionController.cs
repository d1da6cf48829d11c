/*
 * Adds two actions to the generic document controller for cancellation vouchers. One asks the
 * facade to evaluate a cancellation by its string identifier, and the other hands a numeric
 * identity to Broadcast.PropageAction. Both report success as true, and on an exception return
 * false after passing it to HandleException.
 */
using Miratix.Business.Contabilidad;
using System;
using Miratix.Web;
using Miratix.Web.Controllers.Kernel;
using Miratix.Kernel.Notification;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Contabilidad
{
	/// <summary>
	/// Controlador para consultar/administrar la infromacion
	/// </summary>
	[Route("api/contabilidad/comprobante-cancelacion")]
    public class ComprobanteCancelacionController : DocumentController<ComprobanteCancelacionInfo, ComprobanteCancelacionDetail, ComprobanteCancelacionService, ComprobanteCancelacionFacade>
    {
        /// <summary>
        /// Este constructor inicializa el controlador 
        /// </summary>
        public ComprobanteCancelacionController(): base(new ComprobanteCancelacionFacade())       
        {
		}

        [HttpPost]
        [Route("evaluar-proceso")]
        public bool EvaluarProceso(string idComprobanteCancelacion)
        {
            try
            {
                // Success here means only that EvaluarProceso raised no exception; its outcome is
                // not inspected.
                this.Facade.EvaluarProceso(this.SessionID, idComprobanteCancelacion);
                return true;
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                return false;
            }
        }
        [HttpGet]
        [Route("propage-event")]
        public bool PropageEvent(int identity)     
        {
            try
            {
                // Broadcast is reached statically, so this call uses neither the session nor the
                // facade.
                Broadcast.PropageAction(identity);
                return true;
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                return false;
            }
        }
    }
}
