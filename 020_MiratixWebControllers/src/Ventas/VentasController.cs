/*
 * Exposes api/ventas/ventas for sales documents, adding actions to those inherited from
 * DocumentController. Save turns raw JSON into a VentaInfo through the facade and then updates it.
 * Other actions search sales, fetch invoice PDF or XML links, period statistics and a sale format
 * as bytes. RegeneraFactura reads the sale first and then asks the accounts-receivable facade to
 * regenerate the invoice linked to it.
 */
using System;
using System.Collections.Generic;

using Miratix.Business.Credito;
using Miratix.Business.Ventas;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Web.Controllers.Kernel;

using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;

namespace Miratix.Web.Controllers.Ventas
{
    [Route("api/ventas/ventas")]
    public class VentasController : DocumentController<VentaInfo, VentaDetail, VentaService, VentaFacade>
    {
        public VentasController() : base(new VentaFacade()) { }

        [HttpPost]
        [Route("save")]
        public VentaInfo Save([FromBody] JObject ventaJson)
        {
            try
            {
                // The body is taken as an untyped JObject and converted by the facade, so the
                // facade's Deserialize decides how the JSON maps onto VentaInfo.
                VentaInfo venta = Facade.Deserialize(SessionID, ventaJson);
                // The response is whatever VentaInfo Update returns, not the deserialized input.
                VentaInfo ncId = Facade.Update(SessionID, venta);
                return ncId;
            }
            catch (Exception exception)
            {
                HandleException(exception);
                return null;
            }
        }


        [HttpGet]
        [Route("search-ventas")]
        public List<VentaItem> SearchKeyword(int idBranch, string keyword)
        {
            // Remains null if the search throws, so failed and empty searches differ: null versus
            // an empty list.
            List<VentaItem> data = null;

            try
            {
                var facade = new VentaFacade();
                data = facade.BuscarVentas(SessionID, idBranch, keyword);
            }
            catch (Exception ex)
            {
                HandleException("Error al obtener ventas", ex);
            }
            return data;
        }

        [HttpGet]
        [Route("pdf-factura")]
        public FileLink GenerarPdfFactura(string idVenta)
        {
            try
            {
                // The facade produces a FileLink for the sale's PDF; the ID is passed as a string,
                // unchanged.
                FileLink result = Facade.GenerarPdfFactura(SessionID, idVenta);
                return result;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("xml-factura")]
        public FileLink GetXmlFactura(string idVenta)
        {
            try
            {
                FileLink objArchivo = Facade.GetXmlFactura(SessionID, idVenta);
                return objArchivo;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("estadistica-periodo")]
        public DataTable LoadEstadisticaPeriodo(int idSucursal, DateTimeOffset fechaInicial, DateTimeOffset fechaFinal)
        {
            try
            {
                var result = Facade.LoadEstadisticaPeriodo(SessionID, idSucursal, fechaInicial, fechaFinal);
                return result;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("formato-venta")]
        public byte[] GenerarFormatoVenta(string idVenta)
        {
            try
            {
                // The raw bytes from the facade are returned as the response body, or null after
                // an exception.
                var result = Facade.GetFormatoVenta(SessionID, idVenta);
                return result;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }


        [HttpPost]
        [Route("regenerar-factura")]
        public void RegeneraFactura(string IdVenta)
        {
            try
            {
                var venta = new VentaFacade();

                // The sale must be loaded first because the invoice to regenerate is reached
                // through its CuentaPorCobrar.
                VentaInfo objVenta = venta.GetDetail(SessionID, IdVenta);

                var cxc = new CuentaPorCobrarFacade();
                // If the loaded sale has no CuentaPorCobrar, reading Identity throws and the error
                // goes to HandleException with the message below.
                cxc.RegenerarFactura(SessionID, objVenta.CuentaPorCobrar.Identity);
            }
            catch (Exception ex)
            {
                HandleException("Error al regenerar la factura.", ex);
            }
        }

    }
}
