/*
 * Exposes return documents through the generic document facade and adds one method that turns a
 * JSON object into a DevolucionInfo.
 */
using Miratix.Kernel.Business;
using Miratix.Data;
using System;
using Newtonsoft.Json.Linq;
namespace Miratix.Business.Ventas
{
    public class DevolucionFacade : DocumentFacade<DevolucionInfo, DevolucionDetail, DevolucionService>
    {
        public DevolucionFacade():base(new DevolucionService()){ }
        public DevolucionInfo Deserialize(Guid sessionID, JObject devolucionJson)
        {
            // Nothing is opened here; the service runs on whatever Connection and Transaction the
            // facade holds when this is called.
            DevolucionService service = new DevolucionService(sessionID, this.Connection, this.Transaction);
            DevolucionInfo devolucion = service.Deserialize(devolucionJson);

            return devolucion;
        }


    }
}
