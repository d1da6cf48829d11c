/*
 * Serves graph data under api/analytic/graphs in two forms: GetDataResult builds the result during
 * the request, while LoadAsyncDataResult returns an AsyncTaskInfo from the queue namespace
 * describing queued work. Both replace Facade with a new GraphFacade and pass the values string on
 * unparsed.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel;
using Miratix.Kernel.Queue;
using Miratix.Business.Analytic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Miratix.Web.Controllers.Analytic
{
    [Route("api/analytic/graphs")]
    public class GraphsController : Kernel.CatalogController<GraphFacade, GraphService, GraphInfo>
    {
        public GraphsController()
            :base(new GraphFacade())
        {
        }

        [HttpGet, Route("get-data-result")]
        public GraphDataResultInfo GetDataResult(int idGraph, string values)
        {
            try
            {
                Facade = new GraphFacade();
                return Facade.GetDataResult(SessionID, idGraph, values);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }

        [HttpGet, Route("load-async-data-result")]
        public AsyncTaskInfo LoadAsyncDataResult(Guid sessionID, int idGraph, string values)
        {
            try
            {
                Facade = new GraphFacade();
                // The controller's SessionID property, not the sessionID query argument, is what
                // reaches the facade.
                return Facade.LoadAsyncDataResult(SessionID, idGraph, values);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }
    }
}
