/*
 * Exposes client-related distribution endpoints under api/distribucion/clientes on top of the
 * generic catalog controller, which receives a new ClienteFacade. Each action forwards the
 * caller's SessionID and its query or body values to one facade method and returns the result as
 * is. Failures go to the inherited HandleException. If HandleException returns, the actions with a
 * return value return null and the void actions return nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Business.Distribucion;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/clientes")]
    public class ClientesController : CatalogController<ClienteFacade, ClienteService, ClienteInfo>
    {
        public ClientesController() : base(new ClienteFacade()) { }

        [HttpGet]
        [Route("impresion-lote-cfdi")]
        public void GenerarImpresionLoteCFDI(DateTimeOffset fechaComprobantes, int idSucursal, string rfc, string condicionesPago)
        {
            try
            {
                // A missing rfc query value arrives as null, so it is turned into an empty string
                // and the facade always receives a non-null rfc. condicionesPago is passed through
                // even when it is null.
                if (rfc == null) rfc = string.Empty;
                Facade.GenerarImpresionLoteCFDI(SessionID, fechaComprobantes, idSucursal, rfc, condicionesPago);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpGet]
        [Route("cancelar-facturas")]
        public void CancelarFacturas(DateTime fecha, int idSucursal)
        {
            try
            {
                this.Facade.CancelarFacturasRechazadas(this.SessionID, fecha, idSucursal);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        [HttpGet]
        [Route("lotes-cfdi")]
        public List<LoteImpresionCfdiItem> LoadLotesImpresionCFDI(int idSucursal, DateTimeOffset fechaLotes)
        {
            try
            {
                return Facade.LoadLotesImpresionCFDI(SessionID, idSucursal, fechaLotes);
                
            }
            catch (Exception ex)
            {
                HandleException(ex);
                // This line is reached only if HandleException returns instead of throwing. The
                // client then gets null rather than an empty list.
                return null;
            }
        }
        [HttpGet]
        [Route("archivos-lote-impresion")]
        public List<string> GetArchivosLoteImpresion(int idLote)
        {
            try
            {
                return Facade.GetArchivosLoteImpresion(SessionID, idLote);

            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpPost]
        [Route("archivos-lote-impresion-multiple")]
        public List<string> GetArchivosLoteImpresionMultiple([FromBody] List<int> lotes)
        {
            try
            {
                // This uses the same facade method name as the single-lot action, but the overload
                // that takes the whole list of lot ids from the body, for example [3, 7] in one
                // request.
                return Facade.GetArchivosLoteImpresion(SessionID, lotes);

            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
        [HttpGet]
        [Route("facturas-impresion")]
        public DataTable GetFacturasPeriodo(int idSucursal, DateTime fechaIni, DateTime fechaFin)
        {
            try
            {
                return Facade.GetFacturasPeriodo(SessionID, idSucursal,fechaIni,fechaFin);

            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("clientes-rutas")]
        public DataTable GetClientesRutas(int idCliente)
        {
            try
            {
                return Facade.GetClientesRutas(SessionID, idCliente);

            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}
