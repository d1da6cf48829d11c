/*
 * Accepts order packages from devices under api/distribucion/pedidos. The body is bound to
 * RutaDescargaInfo, and its route id, date and Pedidos text are handed to the facade for queueing.
 */
using Miratix.Business.Distribucion;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using Newtonsoft.Json;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/pedidos")]
    public class PedidosController : DocumentController<PedidoInfo, PedidoDetail, PedidoService, PedidoFacade>
    {
        public PedidosController() : base(new PedidoFacade()) { }
        
        [HttpPost]
        [Route("encolar-pedidos-dispositivo")]
        public void EncolarPedidosDispositivo ([FromBody]RutaDescargaInfo Paquete)
        {
            try
            {
                var prueba = DateTime.Now;
                Facade.EncolarPedidosDispositivo(SessionID, Paquete.IdRuta, Paquete.Fecha, Paquete.Pedidos);

            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }        
    }

    /// <summary>
    /// Request body for device downloads. OptOut serializes every public property unless it is
    /// excluded, and Pedidos is carried as a single string that is passed to the facade as
    /// received.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class RutaDescargaInfo
    {
        public int IdRuta { get; set; }
        public DateTime Fecha { get; set; }
        public string Pedidos { get; set; }
    }
}
