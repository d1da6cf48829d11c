/*
 * Returns event log entries for a date range, source and type at
 * api/kernel/tracing/event-log/load, creating a new facade on each call.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Tracing;

namespace Miratix.Web.Controllers.Kernel.Tracing
{
    [Route("api/kernel/tracing/event-log")]
    public class EventLogController : BaseController
    {
        public EventLogController() : base() {}

        [Route("load")]
        [HttpGet]
        public List<EventLogEntry> LoadLog(DateTimeOffset startDate, DateTimeOffset endDate, string source, int type)
        {
            try
            {
                var facade = new EventLogFacade();
                // A missing source value reaches the facade as an empty string, never null.
                if(source == null) 
                    source = string.Empty;
                
                var log = facade.LoadLog(SessionID, startDate, endDate, source, type);
                return log;
            }
            catch (Exception exc)
            {
                HandleException(exc);
                return null;
            }
        }
    }
}
