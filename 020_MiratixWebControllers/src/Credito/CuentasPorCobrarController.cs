/*
 * Exposes accounts-receivable operations for customer orders over HTTP. Each action creates its
 * own PedidoFacade and passes the session ID as the first argument. An order, keyed by idPedidoTit
 * plus date and origin, leads to a receivable, its printout or voucher XML, payments, collections,
 * cancellation and substitution. Paged search of customer orders and balance imports sit around
 * them. Boolean actions return true only when the facade call raises no exception; on failure each
 * passes the exception, usually with a Spanish message, to HandleException and then returns false,
 * null or an error string.
 */
using Miratix.Kernel.Queue;
using Miratix.Kernel.Search;
using Miratix.Web;
using Miratix.Web.Controllers.Kernel;
using System;

using static Miratix.Kernel.Server;
using Miratix.Kernel;
using FensaLin.Custom.Dorrivan;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Credito
{
    [Route("api/custom/zalteza/credito/cuentasPorCobrar")]
    public class CuentasPorCobrarController : BaseController
    {
        [HttpGet]
        [Route("importar-ventas")]
        public void facturar(string codigoSucursal, int idSucursal, DateTime fechaCobro, string origen)
        {
            try
            {
                var facade = new PedidoFacade();
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                return;
            }
        }

        [HttpGet]
        [Route("importar-saldos")]
        public void ImportarSaldos(int IdEmpresa)
        {
            try
            {
                var facade = new PedidoFacade();
                // ImportarSaldos is a GET while the recalculating variant below is a POST; both
                // hand only the company to the facade.
                facade.ImportarSaldos(this.SessionID, IdEmpresa);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                return;
            }
        }

        [HttpPost]
        [Route("importar-saldos-recalcular")]
        public void ImportarSaldosRecalcular(int idEmpresa)
        {
            try
            {
                var facade = new PedidoFacade();
                facade.ImportarSaldosRecalcular(this.SessionID, idEmpresa);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                return;
            }
        }

        [HttpPost]
        [Route("search-pedidos-cliente")]
        public SearchResult SearchPedidoCliente(int idBranch, [FromBody]SearchRequest request)
        {
            try
            {
                // Created before the null check so both branches fill the same result object.
                SearchResult result = new SearchResult();
                if (request != null)
                {
                    // Stays 0 when request.Paged is false, and that 0 is what reaches the facade
                    // as the page number.
                    int pageNumber = 0;

                    // The facade receives PageIndex plus one, so PageIndex 2 becomes page 3; the
                    // no-request fallback below likewise asks for page 1.
                    if (request.Paged) pageNumber = request.PageIndex + 1;
                    var facade = new PedidoFacade();
                    // The total uses the same conditions as the page query but no order or paging,
                    // so TotalRows counts every matching order for the branch, not just the
                    // returned page.
                    result.TotalRows = facade.GetTotalRecordsPedidoCliente(this.SessionID, idBranch, request.Conditions);
                    result.Rows = facade.SearchPedidoCliente(this.SessionID, idBranch, request.Conditions, request.Order, pageNumber, request.PageSize);
                }
                else
                {
                    var facade = new PedidoFacade();
                    result.TotalRows = facade.GetTotalRecordsPedidoCliente(this.SessionID, idBranch, null);
                    // Without a request body the search falls back to no conditions, no order,
                    // page 1 and 20 rows per page.
                    result.Rows = facade.SearchPedidoCliente(this.SessionID, idBranch, null, null, 1, 20);
                }
                return result;
            }
            catch (Exception ex)
            {
                this.HandleException("Error al ejecutar la búsqueda.", ex);
                // Null here, rather than an empty SearchResult, is what a failed search yields if
                // HandleException returns.
                return null;
            }
        }

        [HttpPost]
        [Route("generar-cuenta-por-cobrar")]
        public bool GenerarCxCPedido(string idPedidoTit, int idSucursal, string codigoSucursal, string origen, bool refacturar)
        {
            try
            {
                var facade = new PedidoFacade();
                // The two trailing arguments are fixed to false and null, so this overload passes
                // no date; the -fecha route below supplies one in that last position.
                facade.GenerarCxCPedido(this.SessionID, idPedidoTit, codigoSucursal, idSucursal, origen, refacturar, false, null);
                return true;
            }
            catch (Exception ex)
            {
                this.HandleException("Error al ejecutar la búsqueda.", ex);
                return false;
            }
        }

        [HttpPost]
        [Route("generar-cuenta-por-cobrar-fecha")]
        public string GenerarCxCPedido(string idPedidoTit, int idSucursal, string codigoSucursal, string origen, bool refacturar, string fecha)
        {
            try
            {
                var facade = new PedidoFacade();
                // The fecha string is parsed by Convert.ToDateTime under the current culture and
                // then only relabelled as UTC without shifting the clock time, so a parsed 10:00
                // stays 10:00 at offset +00:00.
                facade.GenerarCxCPedido(this.SessionID, idPedidoTit, codigoSucursal, idSucursal, origen, refacturar, false, new DateTimeOffset(DateTime.SpecifyKind(Convert.ToDateTime(fecha), DateTimeKind.Utc)));
                // After generating, the reference is read back for the same order, and the client
                // receives it as the string result.
                return facade.GetReferencia(this.SessionID, idPedidoTit);
            }
            catch (Exception ex)
            {
                this.HandleException("Error: al generar la cuenta por cobrar.", ex);
                // On failure the string result carries the "Error:" prefix and the exception
                // message, which is what separates it from a reference in the same string return.
                return "Error: al generar la cuenta por cobrar. " + ex.Message;
            }
        }

        [HttpGet]
        [Route("generar-impresion")]
        public byte[] GenerarImpresion(string idComprobanteTit)
        {
            try
            {
                var facade = new PedidoFacade();
                // The bytes come from the facade unchanged; null in place of the bytes marks a
                // failure.
                return facade.GenerarImpresion(this.SessionID, idComprobanteTit);
            }
            catch (Exception ex)
            {
                this.HandleException("Error al generar la impresión del pedido.", ex);
                return null;
            }
        }

        [HttpGet]
        [Route("generar-impresion-pedido")]
        public byte[] GenerarImpresionByPedido(string idPedidoTit, DateTime fecha, string origen)
        {
            try
            {
                var facade = new PedidoFacade();
                // Produces the same kind of print as GenerarImpresion, but locates it from the
                // order's id, date and origin instead of a voucher id.
                return facade.GenerarImpresionByPedido(this.SessionID, idPedidoTit, fecha, origen);
            }
            catch (Exception ex)
            {
                this.HandleException("Error al generar la impresión del pedido.", ex);
                return null;
            }
        }

        [HttpGet]
        [Route("get-comprobante-xml")]
        public string GetPedidoComprobanteXml(string idPedidoTit, DateTime fecha, string origen)
        {
            try
            {
                var facade = new PedidoFacade();
                // The XML arrives as a plain string from the facade, located by the order's id,
                // date and origin.
                return facade.GetPedidoComprobanteXml(this.SessionID, idPedidoTit, fecha, origen);
            }
            catch (Exception ex)
            {
                this.HandleException("Error al generar la impresión del pedido.", ex);
                return null;
            }
        }

        [HttpPost]
        [Route("cancelar-cuenta-por-cobrar")]
        public bool CancelarCuentaPorCobrar(string idPedidoTit, DateTime fecha, string origen)
        {
            try
            {
                var facade = new PedidoFacade();
                // Cancels by order key (id, date, origin); the -by-id route below reaches a
                // two-argument overload of the same facade method using the receivable's id.
                facade.CancelarCuentaPorCobrar(this.SessionID, idPedidoTit, fecha, origen);
                return true;
            }
            catch (Exception ex)
            {
                this.HandleException("Error al cancelar la cuenta por cobrar.", ex);
                return false;
            }
        }

        [HttpPost]
        [Route("cancelar-cuenta-por-cobrar-refacturacion")]
        public bool CancelarCuentaPorCobrarRefacturacion(string idPedidoTit, DateTime fecha)
        {
            try
            {
                var facade = new PedidoFacade();
                // This re-invoicing variant takes no origin, unlike CancelarCuentaPorCobrar above.
                facade.CancelarCuentaPorCobrarRefacturacion(this.SessionID, idPedidoTit, fecha);
                return true;
            }
            catch (Exception ex)
            {
                this.HandleException("Error al cancelar la cuenta por cobrar.", ex);
                return false;
            }
        }

        [HttpPost]
        [Route("cancelar-cuenta-por-cobrar-by-id")]
        public bool CancelarCuentaPorCobrarByID(string idCuentaPorCobrar)
        {
            try
            {
                var facade = new PedidoFacade();
                facade.CancelarCuentaPorCobrar(this.SessionID, idCuentaPorCobrar);
                return true;
            }
            catch (Exception ex)
            {
                this.HandleException("Error al cancelar la cuenta por cobrar.", ex);
                return false;
            }
        }

        [HttpPost]
        [Route("generar-abono")]
        public bool GenerarAbono(int idSucursal, string codigoSucursal, string idPedidoTit, DateTime fechaPedido, string origen, decimal abono, DateTime fechaAbono, string idCuentaPorCobrarTit)
        {
            try
            {

                var facade = new PedidoFacade();
                // The payment amount and its own date travel with the order key and the target
                // receivable id; the amount is passed through without any check here.
                facade.GenerarAbono(this.SessionID, idSucursal, codigoSucursal, idPedidoTit, fechaPedido, origen, abono, fechaAbono, idCuentaPorCobrarTit);
                return true;
            }
            catch (Exception ex)
            {
                this.HandleException("Error al cancelar la cuenta por cobrar.", ex);
                return false;
            }
        }

        [HttpPost]
        [Route("desglosar-abonos")]
        public bool DesglosarAbonos()
        {
            try
            {
                var facade = new PedidoFacade();
                // No order, branch or company is passed; the facade works from the session alone.
                facade.DesglozarAbonos(this.SessionID);
                return true;
            }
            catch (Exception ex)
            {
                this.HandleException("Error al intentar desglozar los abonos de la cuenta por cobrar.", ex);
                return false;
            }
        }

        [HttpPost]
        [Route("generar-adenda")]
        public bool GenerarAdenda(string idPedidoTit, DateTime fecha, string origen)
        {
            try
            {
                PedidoFacade facade = new PedidoFacade();
                // Although routed as generar-adenda, the facade call is RegenerarAdenda for the
                // given order key.
                facade.RegenerarAdenda(SessionID, idPedidoTit, fecha, origen);
                return true;
            }
            catch (Exception ex)
            {
                HandleException("Error al generar la adenda.", ex);
                return false;
            }
        }

        [HttpGet]
        [Route("generar-cobranza")]
        public bool GenerarCobranza(int idSucursal, string idCuentaPorCobrarTit)
        {
            try
            {
                PedidoFacade facade = new PedidoFacade();
                // A GET that performs work: the collection is generated for one receivable in the
                // given branch.
                facade.GenerarCobranza(SessionID, idSucursal, idCuentaPorCobrarTit);
                return true;
            }
            catch (Exception ex)
            {
                HandleException("Error al generar la cobranza", ex);
                return false;
            }
        }

        [HttpPost]
        [Route("sustituir")]
        public bool SustituirComprobante(string idPedidoTit, DateTime fechaPedido, string origen)
        {
            try
            {
                PedidoFacade facade = new PedidoFacade();
                // Substitution is keyed by the order's id, date and origin, like printing and
                // cancellation.
                facade.SustituirComprobante(SessionID, idPedidoTit, fechaPedido, origen);
                return true;
            }
            catch (Exception ex)
            {
                HandleException("Error al generar la cobranza", ex);
                return false;
            }
        }

    }

}
