/*
 * Exposes query datasource loading under api/analytic/queries, either synchronously as a DataTable
 * or JSON text, or as queued AsyncTaskInfo tasks. Three of the actions take user, passwd,
 * workStation and timeZone, log in through UsuarioFacade, and use the SessionID of the returned
 * session. The -api variant uses the controller's SessionID instead. Values arrive as a JSON
 * string; every action except the -api one parses it into a string dictionary, while the -api
 * action hands the raw string to the facade.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Business.Analytic;
using Miratix.Kernel.Security;
using Miratix.Kernel.Queue;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Primitives;
using Microsoft.AspNetCore.Http;
using Miratix.Kernel;

namespace Miratix.Web.Controllers.Analytic
{
    [Route("api/analytic/queries")]
    public class QueriesController : Kernel.CatalogController<QueryFacade, QueryService, QueryInfo>
    {
        public QueriesController()
            : base(new QueryFacade())
        {
        }

        [HttpGet("get-datasource")]
        public DataTable LoadDatasource(string user, string passwd, string workStation, int timeZone, int idQuery, int idDatasource, string values)
        {
            try
            {
                // values must be a JSON object of string pairs; for example, {"id":"7","tipo":"A"}
                // yields two entries. A null or malformed string makes JsonConvert throw, which
                // lands in the catch.
                Dictionary<string, string> parameters = JsonConvert.DeserializeObject <Dictionary<string, string>>(values);

                var usuarioFacade = new UsuarioFacade();
                // Login runs first, and its session ID, not the controller's, scopes the query.
                SessionInfo session = usuarioFacade.LogIn(user, passwd, workStation, timeZone);
                
                var queryFacade = new QueryFacade();
                return queryFacade.LoadDatasource(session.SessionID, idQuery, idDatasource, parameters);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }
        [HttpGet("get-datasource-text")]
        public string LoadDatasourceText(string user, string passwd, string workStation, int timeZone, int idQuery, int idDatasource, string values)
        {
            try
            {
                Dictionary<string, string> parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(values);

                var usuarioFacade = new UsuarioFacade();
                SessionInfo session = usuarioFacade.LogIn(user, passwd, workStation, timeZone);

                var queryFacade = new QueryFacade();
               var result = queryFacade.LoadDatasource(session.SessionID, idQuery, idDatasource, parameters);
                // Newtonsoft writes a DataTable as a JSON array with one object per row, so the
                // caller receives text rather than a serialized table object.
                return JsonConvert.SerializeObject(result);
            }
            catch (Exception e)
            {
                HandleException(e);
                // Failure gives an empty string rather than null, unlike the other actions here.
                return string.Empty;
            }
        }
        [HttpGet("get-async-datasource-api")]
        public AsyncTaskInfo LoadAsyncDatasourceApi(int idQuery, int idDatasource, string values)
        {
            try
            {
                var queryFacade = new QueryFacade();
                return queryFacade.LoadAsyncDatasource(SessionID, idQuery, idDatasource, values);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }
        [HttpGet("get-async-datasource")]
        public AsyncTaskInfo LoadAsyncDatasource(string user, string passwd, string workStation, int timeZone, int idQuery, int idDatasource, string values)
        {
            try
            {
                Dictionary<string, string> parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(values);

                var usuarioFacade = new UsuarioFacade();
                SessionInfo session = usuarioFacade.LogIn(user, passwd, workStation, timeZone);
                
                var queryFacade = new QueryFacade();
                return queryFacade.LoadAsyncDatasource(session.SessionID, idQuery, idDatasource, parameters);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }
    }
}
