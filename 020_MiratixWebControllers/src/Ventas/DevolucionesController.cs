/*
 * Sales return endpoints under api/ventas/devoluciones, built on DocumentController with a new
 * DevolucionFacade. It adds a save action that accepts raw JSON and lets the facade both parse and
 * persist it.
 */
using System;
using Miratix.Business.Ventas;
using Miratix.Kernel.Printing;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Reporting.WebForms;
using Newtonsoft.Json.Linq;

namespace Miratix.Web.Controllers.Ventas
{
    [Route("api/ventas/devoluciones")]
    public class DevolucionesController : DocumentController<DevolucionInfo, DevolucionDetail, DevolucionService,DevolucionFacade>
    {
        public DevolucionesController() : base(new DevolucionFacade()) { }

        [Route("save")]
        [HttpPost]
        public DevolucionInfo Save([FromBody]JObject devolucionJson)
        {
            try
            {
                // Deserialisation happens first; if it throws, Update is never called and null is
                // returned. On success, the object returned by Update replaces the parsed one.
                DevolucionInfo info = Facade.Deserialize(SessionID, devolucionJson);
                info = Facade.Update(SessionID, info);
                return info;
            }
            catch (System.Exception e)
            {
                HandleException(e);
                return null;
            }
        }
    }
}
