/*
 * Lets clients import the vouchers of a póliza, import a single CFDI by UUID, and update póliza
 * associations for a company. Each action goes through a fresh PolizaComprobanteFacade with the
 * session ID. Every action returns true when the facade call raises no exception, and false after
 * passing the exception to HandleException.
 */
using static Miratix.Kernel.Server;
using Miratix.Web.Controllers.Kernel;
using Lorlerel.Custom;
using Lorlerel.Custom.ADD;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Credito
{
    [Route("api/custom/lorlerel/poliza-comprobante")]
    public class PolizaComprobanteController : BaseController
    {
        [HttpPost]
        [Route("importar-comprobante")]
        public bool ImportarComprobante(string idPolizaTit, DateTime fechaPoliza, string origen, int idCompany)
        {
            try
            {
                var facade = new PolizaComprobanteFacade();
                facade.ImportarComprobante(this.SessionID, idPolizaTit, fechaPoliza, origen, idCompany);
                return true;
            }
            catch (Exception ex)
            {
                this.HandleException("Error al importar los comprobantes de la póliza.", ex);
                return false;
            }
        }

        [HttpPost]
        [Route("importar-cfdi")]
        public bool ImportarCfdi(string uuid, string origen, string comprobanteOrigen, string tipo, int idCompany)
        {
            try
            {
                var facade = new PolizaComprobanteFacade();
                // This reaches a different ImportarComprobante overload from the one above, keyed
                // by the CFDI UUID with its origin, source voucher and type rather than by a
                // póliza.
                facade.ImportarComprobante(this.SessionID, uuid, origen, comprobanteOrigen, tipo, idCompany);
                return true;
            }
            catch (Exception ex)
            {
                this.HandleException("Error al importar el cfdi.", ex);
                return false;
            }
        }

        [HttpPost]
        [Route("update-asociacion")]
        public bool UpdateAsociacion(string guidEmpresa, [FromBody]List<Asociacion> referencia)
        {
            try
            {
                var facade = new PolizaComprobanteFacade();
                // The bound list is serialised back to a JSON string with Newtonsoft before
                // reaching the facade, so the facade receives text rather than Asociacion objects;
                // a missing body would serialise as "null".
                facade.UpdatePolizaAsociacion(this.SessionID, guidEmpresa, JsonConvert.SerializeObject(referencia));
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }
    }

}
