/*
 * Exposes one POST endpoint that asks PedidoFacade to generate a distribution order from an
 * existing order, and returns true when that call does not throw.
 */
using Miratix.Web.Controllers.Kernel;
using FensaLin.Custom.Dorrivan;
using Microsoft.AspNetCore.Mvc;
using System;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/custom/zalteza/distribucion/pedidos")]
    public class PedidoDorrivanConntroller : BaseController
    {
        [HttpPost("generar-pedido-dorrivan")]
        public bool GenerarPedidoDorrivan(string idPedidoTit, int idSucursal, string codigoSucursal, string origen, bool regenerar)
        {
            try
            {
                var facade = new PedidoFacade();
                // Only the order id, branch code, branch id, origen and regenerar come from the
                // caller. The date, the remaining flags and the last argument are fixed here, so
                // clients cannot set them.
                facade.GenerarPedidoDistribucion(SessionID, idPedidoTit, codigoSucursal, idSucursal, origen, new DateTime(1970, 01, 01), false, regenerar, false, false, null); 
                return true;
            }
            catch (Exception exception)
            {
                base.HandleException("Error al ejecutar la búsqueda.", exception);
                return false;
            }
        }
    }
}
