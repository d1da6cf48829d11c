/*
 * Action filter that runs before the action and sets the controller's SessionID from the
 * Miratix-sessionID request header, or to Guid.Empty when the header is absent.
 */
using System;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Miratix.Web.Controllers.Kernel
{
    public class SessionAttribute:ActionFilterAttribute
    {
        private const string SESSION_TAG = "Miratix-sessionID";

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            var controller = (BaseController)context.Controller;
            if (context.HttpContext.Request.Headers[SESSION_TAG] != Microsoft.Extensions.Primitives.StringValues.Empty) 
            {
                // A header value that is not a valid GUID makes Guid.Parse throw a FormatException
                // before the action starts.
                controller.SessionID = Guid.Parse((string)context.HttpContext.Request.Headers[SESSION_TAG]);
            }
            else 
            {
                controller.SessionID = Guid.Empty;
            }
        }
    }
}
