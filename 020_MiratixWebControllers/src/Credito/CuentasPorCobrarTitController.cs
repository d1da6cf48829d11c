/*
 * Exposes HTTP endpoints under api/credito/cuentas-por-cobrar-tit. Each endpoint forwards its
 * request, with the inherited SessionID, to a CuentaPorCobrarFacade, or to a ComprobantePagoFacade
 * for stamping. Most actions wrap the facade call in try/catch and hand failures to the inherited
 * HandleException. They then return whatever the local result holds, which is null, false or a
 * freshly built empty DataTable when the call threw. TimbrarComprobantePago differs: it turns an
 * error into a text reply instead of calling HandleException. The base DocumentController gets its
 * own facade through the constructor, yet several actions build a new facade per call.
 */
using Miratix.Business.Credito;
using Miratix.Web.Controllers.Kernel;
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;

namespace Miratix.Web.Controllers.Credito
{
    [Route("api/credito/cuentas-por-cobrar-tit")]
    public class CuentasPorCobrarTitController
    : DocumentController<CuentaPorCobrarInfo, CuentaPorCobrarDetail, CuentaPorCobrarService, CuentaPorCobrarFacade>
    {
        /// <summary>
        /// Hands a CuentaPorCobrarFacade to the base DocumentController; SearchKeyword,
        /// LoadFacturacionPendiente, GeneraFactura and VerificaComprobanteTimbrado create their own
        /// facade instead.
        /// </summary>
        public CuentasPorCobrarTitController()
            : base(new CuentaPorCobrarFacade())
        {
        }

        #region Métodos REST

        [HttpGet]
        [Route("search-cpc")]
        public List<CuentaPorCobrarItem> SearchKeyword(int idBranch, string keyword, int idDeudor, int idGrupoDeudor)
        {
            // Stays null if the search throws and HandleException returns, so the caller then
            // receives null rather than an empty list.
            List<CuentaPorCobrarItem> lista = null;
            try
            {
                CuentaPorCobrarFacade facade = new CuentaPorCobrarFacade();
                lista = facade.SearchCuentasPorCobrar(SessionID, idBranch, keyword, idDeudor, idGrupoDeudor);
            }
            catch (Exception ex)
            {
                HandleException("Error al obtener la lista de cuentas por cobrar", ex);
            }
            return lista;
        }

        [HttpGet]
        [Route("load-facturacion-pendiente")]
        public DataTable LoadFacturacionPendiente(int IdSucursal, string TipoActor, int IdActor, DateTime FechaIni, DateTime FechaFin)
        {
            // Starts as an empty table and is replaced only when the facade call succeeds, so a
            // handled failure returns an empty DataTable rather than null.
            DataTable dt = new DataTable();
            try
            {
                CuentaPorCobrarFacade facade = new CuentaPorCobrarFacade();
                // The sucursal, actor type, actor id and date range are passed through unchanged
                // together with the session id.
                dt = facade.LoadFacturacionPendiente(SessionID, IdSucursal, TipoActor, IdActor, FechaIni, FechaFin);
            }
            catch (Exception ex)
            {
                HandleException("Error al cargar los conceptos.", ex);
            }
            return dt;
        }

        [HttpPost]
        [Route("genera-factura")]
        public FacturaInfo GeneraFactura(int IdCfdSerie, string CodigoMetodoPago, string CuentaBanco, int IdSucursal, int IdContribuyente,  [FromBody]List<CuentaPorCobrarItem> cxc )
        {
            FacturaInfo factura = null;
            // Only the id of each posted item reaches the facade; the other CuentaPorCobrarItem
            // fields in the body are not used here. A body of three items yields a three-string
            // list in posted order, duplicates included.
            List<string> CxCList = new List<string>();
            cxc.ForEach(
                item =>
                {
                    CxCList.Add(item.id);
                });

            try
            {
                CuentaPorCobrarFacade CxC = new CuentaPorCobrarFacade();
                // factura stays null if generation throws and HandleException returns.
                factura = CxC.GeneraFactura(SessionID, IdCfdSerie, CodigoMetodoPago,CuentaBanco , IdSucursal, IdContribuyente, CxCList);
            }
            catch (Exception ex)
            {
                HandleException("Error al generar la factura.", ex);
            }

            return factura;
        }

        [HttpPost]
        [Route("modificar-addenda")]
        public DataTable ModificarAddenda(string IdCuentaPorCobrar, string OrdenCompra, DateTime FechaOrdenCompra, string NumRemision, DateTime FechaRemision, DateTime FechaEntrega)
        {
            // Empty default so that a failed update still returns a non-null DataTable.
            DataTable dt = new DataTable();

            try
            {
                // Goes through the inherited Facade property rather than building a new facade.
                dt = Facade.ModificarAddenda(SessionID, IdCuentaPorCobrar, OrdenCompra, FechaOrdenCompra, NumRemision, FechaRemision, FechaEntrega);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return dt;
        }

        [HttpPost]
        [Route("requerir-cancelacion")]
        public string RequerirCancelacion(string idCuentaPorCobrar)
        {
            try
            {
                Facade.RequerirCancelacion(SessionID, idCuentaPorCobrar);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            // The reply body is null whether or not the cancellation request succeeded.
            return null;
        }

        [HttpPost]
        [Route("timbrar-comprobante-pago")]
        public string TimbrarComprobantePago(string idComprobantePago)
        {
            try
            {
                // Stamping goes through ComprobantePagoFacade.GenerarXML, with the id forwarded
                // unchanged.
                ComprobantePagoFacade facade = new ComprobantePagoFacade();
                facade.GenerarXML(SessionID, idComprobantePago);
                // On success the reply is the id followed by " Timbrado", e.g. "A1 Timbrado".
                return (idComprobantePago + " Timbrado");
            }
            catch (Exception ex)
            {
                // HandleException is not called here; the exception message comes back as text
                // instead, e.g. a failure for id "A1" returns "Error en el ID: A1, " followed by
                // the message.
                return "Error en el ID: " + idComprobantePago + ", " + ex.Message;
            }
        }

        [HttpPost]
        [Route("verifica-comprobante-timbrado")]
        public bool VerificaComprobanteTimbrado([FromBody]string[] idCuentaPorCobrarTit)
        {
            // False is the reply both when the facade reports false and when the check throws and
            // HandleException returns.
            bool valor = false;

            try
            {
                CuentaPorCobrarFacade CuentaPorCobrar = new CuentaPorCobrarFacade();
                // The whole id array from the body is checked in one facade call that yields a
                // single bool for all ids.
                valor = CuentaPorCobrar.VerificarComprobantetimbrado( SessionID, idCuentaPorCobrarTit);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return valor;
        }

        #endregion
    }
}
