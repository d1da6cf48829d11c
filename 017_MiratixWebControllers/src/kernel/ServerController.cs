/*
 * Serves kernel server data over HTTP GET: a configuration value looked up by path and name, the
 * system session, and whether a given session has expired. The first two actions validate the
 * caller's SessionID before reading.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Security;
using Server = Miratix.Kernel.Server;

namespace Miratix.Web.Controllers.Kernel
{
    [Route("api/kernel/server")]
    public class ServerController : BaseController
    {
        [HttpGet]
        [Route("parameter")]
        public string GetParamater(string path, string name)
        {
            try
            {
                Server.Sessions.Validate(SessionID);
                string value = Server.Configuration.GetValue(path, name);
                return value;
            }
            catch (Exception exc)
            {
                // Any exception from validation or the lookup ends here, so the caller receives
                // null rather than an error.
                this.HandleException(exc);
                return null;
            }
        }
        
        [HttpGet]
        [Route("system-session")]
        public SessionInfo GetSystemSession()
        {
            // Unlike the parameter action, nothing is caught here, so failures propagate.
            Server.Sessions.Validate(SessionID);
            return Server.SystemSession;
        }
        
        [HttpGet]
        [Route("check-session-expiration")]
        public bool IsSessionExpired(Guid sessionID)
        {
            try
            {
                // The caller's own session is not validated; the session checked comes from the
                // query.
                return Server.Sessions.IsExpired(sessionID);
            }
            catch (Exception _exc)
            {
                // The new exception's message carries the session ID and the full text of the
                // original exception.
                throw new Exception ("Error al determinar si la sesión ha expirado: " + sessionID.ToString() + ". " + _exc.ToString());
            }
        }
    }
}
