/*
 * Exposes collection documents through DocumentController on a CobranzaFacade. Adds receivable
 * lookups, the payment receipt as PDF or XML, and batch actions such as reprocessing and rounding.
 * Receivable lookups turn the facade's DataTable into CobranzaDetail objects. The debtor and
 * debtor-group lookups sort the result, while the RFC lookup keeps the facade's order. Every
 * action uses the inherited Facade with the session id and yields null or false when
 * HandleException returns.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Miratix.Business.Credito;
using Miratix.Kernel.Common;
using Miratix.Business.Ventas;

namespace Miratix.Web.Controllers.Credito
{
    /// <summary>
    /// Define una clase que proporciona servicios web al recurso Cobranzas
    /// </summary>
    [Route("api/credito/cobranzas-tit")]
    public class CobranzasTitController : DocumentController<CobranzaInfo, CobranzaDetail, CobranzaService, CobranzaFacade>
    {

        /// <summary>
        /// Inicializa una nueva instancia de la clase CobranzasTitController
        /// </summary>
        public CobranzasTitController()
            : base(new CobranzaFacade())
        { }

        [HttpGet]
        [Route("load-cxc-by-grupo-deudor")]
        public List<CobranzaDetail> LoadCxCbyIdGrupoDeudor(DateTime FechaIni, DateTime FechaFin, int IdGrupoDeudor, string FechaFiltro)
        {
            try
            {
                // Rows are ordered by the tuple (Serie, FolioFactura, Vencimiento), compared
                // element by element. Two rows with the same Serie and FolioFactura fall back to
                // Vencimiento, and OrderBy keeps fully equal rows in their original order.
                // FechaFiltro is passed unparsed, so the facade decides which date the range
                // applies to.
                List<CobranzaDetail> data = DataTableUtils.ToList<CobranzaDetail>(Facade.LoadCxCbyIdGrupoDeudor(SessionID, FechaIni, FechaFin, IdGrupoDeudor, FechaFiltro))
                    .OrderBy(order => (order.Serie, order.FolioFactura, order.Vencimiento)).ToList();
                return data;
            }
            catch (Exception exception)
            {
                HandleException(exception);
                return null;
            }
        }

        [HttpGet]
        [Route("load-cxc-by-deudor")]
        public List<CobranzaDetail> LoadCxCbyIdDeudor(DateTime FechaIni, DateTime FechaFin, int IdDeudor, string FechaFiltro)
        {
            try
            {
                // Same three-key sort as the group lookup, applied to a single debtor.
                List<CobranzaDetail> data = DataTableUtils.ToList<CobranzaDetail>(Facade.LoadCxCbyIdDeudor(SessionID, FechaIni, FechaFin, IdDeudor, FechaFiltro))
                    .OrderBy(order => (order.Serie, order.FolioFactura, order.Vencimiento)).ToList();
                return data;
            }
            catch (Exception exception)
            {
                HandleException(exception);
                return null;
            }
        }

        [HttpGet]
        [Route("load-cxc-by-rfc")]
        public List<CobranzaDetail> LoadCxCbyRFC(DateTime FechaIni, DateTime FechaFin, string RFC)
        {
            try
            {
                // No sort is applied here: rows come back in the order the facade's table holds
                // them.
                List<CobranzaDetail> data =  DataTableUtils.ToList<CobranzaDetail>(Facade.LoadCxCbyRFC(SessionID, FechaIni, FechaFin, RFC));
                return data;
            }
            catch (Exception exception)
            {
                HandleException(exception);
                return null;
            }
        }

        [HttpGet]
        [Route("pdf-comprobante")]
        public FileLink GenerarPdfComprobante(string idCobranza)
        {
            try
            {
                // The cobranza id is a string for both the PDF and XML actions. The FileLink is
                // returned exactly as the facade builds it.
                var fileLink = Facade.GenerarPdfComprobante(SessionID, idCobranza);
                return fileLink;
            }
            catch (Exception exception)
            {
                HandleException(exception);
                return null;
            }
        }

        [HttpGet]
        [Route("xml-comprobante")]
        public FileLink GetXmlComprobante(string idCobranza)
        {
            try
            {
                var fileLink = Facade.GetXmlComprobante(SessionID, idCobranza);
                return fileLink;
            }
            catch (Exception exception)
            {
                HandleException(exception);
                return null;
            }
        }


        [HttpPost]
        [Route("reprocesar")]
        public void Reprocesar()
        {
            try
            {
                // Reprocessing and rounding take nothing beyond the session, so their scope is
                // decided entirely inside the facade. Both are POST actions with no response body.
                Facade.Reprocesar(SessionID);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        [HttpPost]
        [Route("cobranza-por-redondeo")]
        public void PorRedondeo()
        {
            try
            {
                Facade.PorRedondeo(SessionID);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }
        
        [HttpPost]
        [Route("sustituir-comprobante-pago")]
        public void Sustituir(string IdCobranza)
        {
            try
            {
                CobranzaFacade facade = new CobranzaFacade();
                Facade.Sustituir(SessionID, IdCobranza);
            }
            catch (Exception exception)
            {
                // Replacement failures are reported with a message about regenerating the invoice.
                HandleException("Error al regenerar la factura.", exception);
            }
        }

        [HttpPost]
        [Route("generar-comprobante-pago-sin-condiciones")]
        public bool GenerarComprobantePagoFiscalSinCondiciones(string IdCobranza)
        {
            try
            {
                // The facade's boolean is returned directly. So false can mean either the facade's
                // own result or a caught exception.
                return Facade.GenerarComprobantePagoFiscalSinCondiciones(SessionID, IdCobranza);
            }
            catch (Exception exception)
            {
                HandleException(exception);
                return false;
            }
        }

    }
}
