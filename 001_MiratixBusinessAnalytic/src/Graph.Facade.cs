/*
 * Serves graph data. LoadDataResult merges the graph's declared parameters with the caller's
 * values, runs the graph's query through QueryFacade, serializes the resulting table to JSON and
 * saves it as a GraphDataResultInfo. GetDataResult builds the same parameter set but reads a
 * stored result for today's date instead of running the query. LoadAsyncDataResult queues
 * LoadDataResult by name on AsyncTaskFacade so the query runs later. The synchronous methods open
 * a connection from DataServices, build a GraphService on it, close the connection in finally, and
 * send failures to HandlException.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Newtonsoft.Json;

namespace Miratix.Business.Analytic
{
    public class GraphFacade : CatalogFacade<GraphInfo, GraphService>
    {
        public GraphFacade() : base(new GraphService()) { }

        public List<GraphInfo> GetGraphBySchedule(Guid sessionID, int idSchedule)
        {
            this.ValidateSession(sessionID);
            List<GraphInfo> result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                GraphService service = new GraphService(sessionID, this.Connection, Transaction);
                result = service.GetGraphBySchedule(idSchedule);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }

        public GraphDataResultInfo UpdateGraphResult(Guid sessionID, GraphDataResultInfo result)
        {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();

                GraphService service = new GraphService(sessionID, this.Connection, Transaction);
                result = service.UpdateGraphResult(result);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }

        /// <summary>
        /// Runs the graph's query now and stores the outcome. Example: values {"a":"5"} with
        /// declared parameters a (default 1) and b (default 2) yields {a:5, b:2}, because caller
        /// values win and missing ones take their defaults.
        /// </summary>
        public GraphDataResultInfo LoadDataResult(Guid sessionID, int idGraph, string values)
        {
            GraphDataResultInfo result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                GraphService service = new GraphService(sessionID, this.Connection, Transaction);

                GraphInfo info = service.GetDetailFromCache(idGraph);

                //Aqui buscar los datos
                Dictionary<string, string> parameters;

                // An empty string and an empty JSON array both mean the caller sent no values. Any
                // other text must deserialize as a JSON object mapping strings to strings.
                if (!string.IsNullOrEmpty(values) && values != "[]")
                {
                    parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(values);
                }
                else
                {
                    parameters = new Dictionary<string, string>();
                }

                // Keys the caller sent that the graph does not declare are kept and passed on to
                // the query.
                foreach (GraphParameterInfo p in info.Parameters)
                {
                    if (!parameters.ContainsKey(p.Name))
                    {
                        parameters.Add(p.Name, p.Default);
                    }
                }

                QueryFacade qfacade = new QueryFacade();
                // The query's idDataSource selects which data source LoadDatasource runs against.
                QueryInfo queryInfo = qfacade.GetDetailFromCache(sessionID, info.IdQuery);
                DataTable table = qfacade.LoadDatasource(sessionID, info.IdQuery, queryInfo.idDataSource, parameters);

                result = new GraphDataResultInfo();
                result.Hora = DateTimeOffset.Now;
                // Fecha is the calendar day of Hora, with the time part dropped.
                result.Fecha = result.Hora.Date.Date;
                result.IdGraph = info.Identity;
                // With no parameters, Parameters stays as the empty string rather than the text
                // {}. A null table leaves Content at the empty string set by the constructor.
                result.Parameters = parameters.Count > 0 ? JsonConvert.SerializeObject(parameters) : string.Empty;
                if (table != null) result.Content = JsonConvert.SerializeObject(table);

                // The stored result returned by the service replaces the local object and is what
                // the caller receives.
                result = service.UpdateGraphResult(result);
                service.ClearCache(idGraph);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }

        public GraphDataResultInfo GetDataResult(Guid sessionID, int idGraph, string values)
        {
            this.ValidateSession(sessionID);
            GraphDataResultInfo result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();
                GraphService service = new GraphService(sessionID, this.Connection, Transaction);
                GraphInfo info = service.GetDetailFromCache(idGraph);

                Dictionary<string, string> parameters;

                if (!string.IsNullOrEmpty(values) && values != "[]")
                {
                    parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(values);
                }
                else
                {
                    parameters = new Dictionary<string, string>();
                }

                foreach (GraphParameterInfo p in info.Parameters)
                {
                    if (!parameters.ContainsKey(p.Name))
                    {
                        parameters.Add(p.Name, p.Default);
                    }
                }

                // Looks up a stored result by graph, today's local date and the merged parameters.
                // No query is run here.
                result = service.GetDataResult(idGraph, DateTime.Now.Date, parameters);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }

        public AsyncTaskInfo LoadAsyncDataResult(Guid sessionID, int idGraph, string values)
        {
            this.ValidateSession(sessionID);
            AsyncTaskInfo result = null;

            try
            {
                AsyncTaskFacade facade = new AsyncTaskFacade();
                // The task is queued by method name with this facade as its target, so the name
                // and the argument array must match LoadDataResult's signature and order.
                result = facade.QueueTask(sessionID, this, "LoadDataResult", new Object[] { sessionID, idGraph, values });
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }

            return result;
        }
    }
}
