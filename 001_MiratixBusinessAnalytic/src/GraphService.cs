/*
 * Manages graphs, their measures and parameters, and the stored data results produced for them,
 * through the Analytic database objects. GetDetail fills a graph from its base record, its query,
 * its measures and parameters, and looks up today's stored result for the parameter defaults.
 * Update saves the graph and applies measure and parameter changes by State, then reloads both.
 * When an AsyncTask is attached, it stores the task's output as a data result keyed by date, time
 * and a JSON map of parameter names to values. GetDataResult later finds a stored result by
 * matching that JSON against the requested values, newest first.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Data;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Miratix.Business.Analytic
{
    public class GraphService : CatalogService<GraphInfo>
    {
        #region GraphMeasure

        /// <summary>
        /// Reads the measures of one graph in the function's row order. Measure is cast to string,
        /// so a null measure throws and is wrapped below.
        /// </summary>
        public List<GraphMeasureInfo> LoadGraphMesuare(int idGraph)
        {
            try
            {
                FunctionSQL fnGraphsMeasures = new FunctionSQL("Analytic", "fxGraphsMeasures", Connection, Transaction);

                fnGraphsMeasures.Parameters.Add("@IdGraph", DbType.Int32).Value = idGraph;

                DataTable dt = fnGraphsMeasures.GetTable();

                List<GraphMeasureInfo> lMeasures = new List<GraphMeasureInfo>();
                foreach (DataRow dr in dt.Rows)
                {
                    GraphMeasureInfo info = new GraphMeasureInfo();
                    info.ID = (int)dr["IdGraphMeasure"];
                    info.IdGraph = (int)dr["IdGraph"];
                    info.Measure = (string)dr["Measure"];
                    lMeasures.Add(info);
                }

                return lMeasures;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar las medidas de la gráfica", ex);
            }
        }

        public GraphMeasureInfo UpdateGraphMeasure(GraphMeasureInfo info)
        {
            try
            {
                StoredProcedure spUpdate = new StoredProcedure("Analytic", "GraphsMeasuresUPD", Connection, Transaction);
                // The measure id is an input-output parameter, and the value the procedure returns
                // replaces info.ID on the same object that is returned.
                spUpdate.Parameters.Add("@IdGraphMeasure", DbType.Int32, System.Data.ParameterDirection.InputOutput).Value = info.ID;
                spUpdate.Parameters.Add("@IdGraph", DbType.Int32).Value = info.IdGraph;
                spUpdate.Parameters.Add("@Measure", DbType.String).Value = info.Measure;
                spUpdate.Execute();
                info.ID = (int)spUpdate.Parameters["@IdGraphMeasure"].Value;
                return info;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar la medida de la gráfica", ex);
            }
        }

        /// <summary>
        /// Deletes a measure by id alone; Update passes the id of each measure marked DELETED.
        /// </summary>
        public void DeleteGraphMeasure(int identity)
        {
            try
            {
                StoredProcedure spDelete = new StoredProcedure("Analytic", "GraphsMeasuresDEL", Connection, Transaction);
                spDelete.Parameters.Add("@IdGraphMeasure", DbType.Int32).Value = identity;
                spDelete.Execute();
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar la medida de la gráfica", ex);
            }
        }

        #endregion

        #region GraphParameter

        /// <summary>
        /// Text columns go through ToString, so nulls become empty strings, while IdQuery and
        /// IdGraph are cast and must not be null. Value and Default are kept apart because results
        /// are stored under Value in Update and looked up by Default in GetDetail.
        /// </summary>
        public List<GraphParameterInfo> LoadGraphParameters(int idGraph)
        {
            try
            {
                FunctionSQL fnGraphsParameters = new FunctionSQL("Analytic", "fxGraphsParameters", Connection, Transaction);

                fnGraphsParameters.Parameters.Add("@IdGraph", DbType.Int32).Value = idGraph;

                DataTable dt = fnGraphsParameters.GetTable();

                List<GraphParameterInfo> lParameters = new List<GraphParameterInfo>();
                foreach (DataRow dr in dt.Rows)
                {
                    GraphParameterInfo info = new GraphParameterInfo();
                    info.ID = (int)dr["IdGraphParameter"];
                    info.Label = dr["Label"].ToString();
                    info.Name = dr["Name"].ToString();
                    info.Type = dr["Type"].ToString();
                    info.Default = dr["Default"].ToString();
                    info.Value = dr["Value"].ToString();
                    info.IdQuery = (int)dr["IdQuery"];
                    info.IdGraph = (int)dr["IdGraph"];
                    lParameters.Add(info);
                }

                return lParameters;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los parámetros de la gráfica", ex);
            }
        }

        public GraphParameterInfo UpdateGraphParameters(GraphParameterInfo info)
        {
            try
            {
                StoredProcedure spUpdate = new StoredProcedure("Analytic", "GraphsParametersUPD", Connection, Transaction);
                // As with measures, the id comes back from the procedure and replaces info.ID.
                spUpdate.Parameters.Add("@IdGraphParameter", DbType.Int32, System.Data.ParameterDirection.InputOutput).Value = info.ID;
                spUpdate.Parameters.Add("@Label", DbType.String).Value = info.Label;
                spUpdate.Parameters.Add("@Name", DbType.String).Value = info.Name;
                spUpdate.Parameters.Add("@Type", DbType.String).Value = info.Type;
                spUpdate.Parameters.Add("@Default", DbType.String).Value = info.Default;
                spUpdate.Parameters.Add("@Value", DbType.String).Value = info.Value;
                spUpdate.Parameters.Add("@IdQuery", DbType.Int32).Value = info.IdQuery;
                spUpdate.Parameters.Add("@IdGraph", DbType.Int32).Value = info.IdGraph;
                spUpdate.Execute();
                info.ID = (int)spUpdate.Parameters["@IdGraphParameter"].Value;
                return info;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actulizar los parametros de la gráfica", ex);
            }
        }

        /// <summary>
        /// Removes one parameter by its id; Update calls it for parameters marked DELETED.
        /// </summary>
        public void DeleteGraphParameters(int identity)
        {
            try
            {
                StoredProcedure spDelete = new StoredProcedure("Analytic", "GraphsParametersDEL", Connection, Transaction);
                spDelete.Parameters.Add("@IdGraphParameter", DbType.Int32).Value = identity;
                spDelete.Execute();
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el parametro de la gráfica", ex);
            }
        }

        #endregion

        #region ScheduleGraph

        /// <summary>
        /// Lists the graphs that fxGraphsSchedules returns for a schedule, in row order. Each graph
        /// is filled through GetDetailFromCache on its own GraphService, which shares this session,
        /// connection and transaction.
        /// </summary>
        public List<GraphInfo> GetGraphBySchedule(int idSchedule)
        {
            try
            {
                List<GraphInfo> lGraphs = new List<GraphInfo>();

                FunctionSQL fnGraphsBySheduleId = new FunctionSQL("Analytic", "fxGraphsSchedules", Connection, Transaction);
                fnGraphsBySheduleId.Parameters.Add("@IdSchedule", DbType.Int32).Value = idSchedule;
                DataTable dt = fnGraphsBySheduleId.GetTable();
                foreach (DataRow dr in dt.Rows)
                {
                    int idGraph = (int)dr["IdGraph"];
                    GraphService graphService = new GraphService(SessionID, Connection, Transaction);
                    GraphInfo graph = graphService.GetDetailFromCache(idGraph);
                    lGraphs.Add(graph);
                }

                return lGraphs;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar la gráfica", ex);
            }
        }

        #endregion

        #region MetodosHeredados

        /// <summary>
        /// Obtiene maneras específicas de los registros
        /// </summary>
        public override void GetDetail(int idGraph, GraphInfo graph, bool checkStatus)
        {
            // The base call must come first, because the fields below are read from the ItemInfo
            // it leaves. IdQuery is cast and must not be null.
            base.GetDetail(idGraph, graph, checkStatus);
            graph.Nombre = this.ItemInfo["Nombre"].ToString();
            graph.Descripcion = this.ItemInfo["Descripcion"].ToString();
            graph.IdQuery = (int)this.ItemInfo["IdQuery"];
            graph.GraphType = this.ItemInfo["GraphType"].ToString();
            graph.Dimension = this.ItemInfo["Dimension"].ToString();

            // The query is loaded only for a positive IdQuery; otherwise Query is not set here.
            if (graph.IdQuery > 0)
            {
                QueryService queryService = new QueryService(SessionID, Connection, Transaction);
                graph.Query = queryService.GetDetailFromCache(graph.IdQuery);
            }

            graph.Measures = LoadGraphMesuare(graph.Identity);
            graph.Parameters = LoadGraphParameters(graph.Identity);
            // Looks up today's result, using the local date at midnight, with each parameter's
            // Default value. A stored result is found only if it was saved with those same values;
            // otherwise DataResult is null.
            graph.DataResult = GetDataResult(graph.Identity, DateTime.Now.Date, graph.Parameters);
        }

        public override GraphInfo Update(GraphInfo graph)
        {
            // The graph's own columns are added to the inherited SPUpdate before base.Update
            // executes the save.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = graph.Nombre;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = graph.Descripcion;
            SPUpdate.Parameters.Add("@IdQuery", DbType.Int32).Value = graph.IdQuery;
            SPUpdate.Parameters.Add("@GraphType", DbType.String).Value = graph.GraphType;
            SPUpdate.Parameters.Add("@Dimension", DbType.String).Value = graph.Dimension;
            GraphInfo retGraph = base.Update(graph);

            foreach (GraphMeasureInfo item in graph.Measures)
            {
                // IdGraph is set on every measure whatever its state, so new measures attach to
                // the saved graph's identity.
                item.IdGraph = retGraph.Identity;

                // Measures and Parameters must not be null. Items in any state other than
                // MODIFIED, ADDED or DELETED are skipped.
                if (item.State == "MODIFIED" || item.State == "ADDED")
                {
                    UpdateGraphMeasure(item);
                }
                else if (item.State == "DELETED")
                {
                    DeleteGraphMeasure(item.ID);
                }
            }

            foreach (GraphParameterInfo item in graph.Parameters)
            {
                item.IdGraph = retGraph.Identity;

                if (item.State == "MODIFIED" || item.State == "ADDED")
                {
                    UpdateGraphParameters(item);
                }
                else if (item.State == "DELETED")
                {
                    DeleteGraphParameters(item.ID);
                }
            }

            // Measures and parameters are reloaded after the writes, so the result step below uses
            // the stored ids and values.
            retGraph.Measures = LoadGraphMesuare(retGraph.Identity);
            retGraph.Parameters = LoadGraphParameters(retGraph.Identity);
            // AsyncTask is copied from the input because UpdateGraphResult reads it from retGraph.
            // With no task, DataResult becomes null.
            retGraph.AsyncTask = graph.AsyncTask;
            retGraph.DataResult = UpdateGraphResult(retGraph);

            // The cache entry is cleared last, after every write for this graph has run.
            ClearCache(retGraph.Identity);

            return retGraph;
        }

        protected override bool ValidateInfo(GraphInfo graph)
        {
            return base.ValidateInfo(graph);
        }

        public override GraphInfo Create()
        {
            return new GraphInfo();
        }

        #endregion

        #region Contructores

        public GraphService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Analytic", "Graphs", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public GraphService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }
        public GraphService(Guid sessionID)
            : this(sessionID, null)
        {
        }
        internal GraphService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region Result

        /// <summary>
        /// Stores the output of the graph's AsyncTask as a data result and returns the row read
        /// back by id. Returns null when the graph has no task.
        /// </summary>
        public GraphDataResultInfo UpdateGraphResult(GraphInfo graph)
        {
            try
            {
                if (graph.AsyncTask != null)
                {
                    //Obtiene la información Json    
                    Dictionary<string, string> jsonParam = new Dictionary<string, string>();
                    // Parameters are keyed by Name with their current Value. Dictionary.Add throws
                    // on a duplicate or null name, and that error surfaces as a BusinessException.
                    foreach (GraphParameterInfo param in graph.Parameters)
                    {
                        jsonParam.Add(param.Name, param.Value);
                    }

                    StoredProcedure spUpdate = new StoredProcedure("Analytic", "GraphsDataResultsUPD", Connection, Transaction);
                    // The id is sent as 0, and the procedure's output value is then used to read
                    // the stored row back.
                    spUpdate.Parameters.Add("@IdGraphDataResult", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                    spUpdate.Parameters.Add("@Fecha", DbType.DateTime).Value = graph.AsyncTask.FechaSys;
                    spUpdate.Parameters.Add("@Hora", DbType.DateTimeOffset).Value = graph.AsyncTask.HoraInicio;
                    spUpdate.Parameters.Add("@IdGraph", DbType.Int32).Value = graph.Identity;
                    // With no parameters an empty string is stored; with some, a JSON object such
                    // as {"region":"norte","tipo":"A"} is stored. GetDataResult relies on this:
                    // empty text matches only a request with no parameters.
                    spUpdate.Parameters.Add("@Parametro", DbType.String).Value = jsonParam.Count > 0 ? JsonConvert.SerializeObject(jsonParam) : string.Empty;
                    spUpdate.Parameters.Add("@Contenido", DbType.String).Value = graph.AsyncTask.Result;
                    spUpdate.Execute();
                    int idGraphDataResult = (int)spUpdate.Parameters["@IdGraphDataResult"].Value;
                    return GetDataResult(idGraphDataResult);
                }

                return null;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar la informacoón gráfica", ex);
            }
        }

        /// <summary>
        /// Saves a result exactly as given, including its Parameters text. Later lookups by
        /// parameter find it only if that text is empty or a JSON object of names to values. The
        /// procedure's output id then replaces result.IdGraphDataResult.
        /// </summary>
        public GraphDataResultInfo UpdateGraphResult(GraphDataResultInfo result)
        {
            try
            {
                StoredProcedure spUpdate = new StoredProcedure("Analytic", "GraphsDataResultsUPD", Connection, Transaction);
                spUpdate.Parameters.Add("@IdGraphDataResult", DbType.Int32, ParameterDirection.InputOutput).Value = result.IdGraphDataResult;
                spUpdate.Parameters.Add("@Fecha", DbType.DateTime).Value = result.Fecha;
                spUpdate.Parameters.Add("@Hora", DbType.DateTimeOffset).Value = result.Hora;
                spUpdate.Parameters.Add("@IdGraph", DbType.Int32).Value = result.IdGraph;
                spUpdate.Parameters.Add("@Parametro", DbType.String).Value = result.Parameters;
                spUpdate.Parameters.Add("@Contenido", DbType.String).Value = result.Content;
                spUpdate.Execute();
                result.IdGraphDataResult = (int)spUpdate.Parameters["@IdGraphDataResult"].Value;
                return result;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar la informacoón gráfica", ex);
            }
        }

        /// <summary>
        /// Reads one stored result by id, taking only the first row, and returns null when there is
        /// none. Fecha and Hora are cast and must not be null.
        /// </summary>
        public GraphDataResultInfo GetDataResult(int idGraphResult)
        {
            try
            {
                FunctionSQL fnGraphDataResults = new FunctionSQL("Analytic", "fxGraphsDataResultsSEL", Connection, Transaction);
                fnGraphDataResults.Parameters.Add("@IdGraphDataResult", DbType.Int32).Value = idGraphResult;
                DataTable dt = fnGraphDataResults.GetTable();

                if (dt.Rows.Count == 0) return null;

                DataRow dr = dt.Rows[0];

                GraphDataResultInfo result = new GraphDataResultInfo();
                result.IdGraphDataResult = (int)dr["IdGraphDataResult"];
                result.Fecha = (DateTime)dr["Fecha"];
                result.Hora = (DateTimeOffset)dr["Hora"];
                result.IdGraph = (int)dr["IdGraph"];
                result.Parameters = dr["Parametro"].ToString();
                result.Content = dr["Contenido"].ToString();
                return result;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la información", ex);
            }
        }

        /// <summary>
        /// Builds the lookup map from each parameter's Default rather than its Value. This overload
        /// has no try block, so a duplicate or null name throws an ArgumentException without being
        /// wrapped.
        /// </summary>
        public GraphDataResultInfo GetDataResult(int idGraph, DateTime fecha, List<GraphParameterInfo> parameters)
        {
            Dictionary<string, string> jsonParam = new Dictionary<string, string>();
            foreach (GraphParameterInfo param in parameters)
            {
                jsonParam.Add(param.Name, param.Default);
            }
            return GetDataResult(idGraph, fecha, jsonParam);
        }

        /// <summary>
        /// Finds the latest stored result for a graph on a date whose stored parameters match the
        /// request, or returns null when none does.
        /// </summary>
        public GraphDataResultInfo GetDataResult(int idGraph, DateTime fecha, Dictionary<string, string> parameters)
        {
            try
            {
                FunctionSQL fnGraphDataResults = new FunctionSQL("Analytic", "fxGraphsDataResultsByDate", Connection, Transaction);
                fnGraphDataResults.Parameters.Add("@IdGraph", DbType.Int32).Value = idGraph;
                fnGraphDataResults.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha;
                // Sorting by Hora descending makes the first matching row the most recent one on
                // that date.
                fnGraphDataResults.SortExpression = "Hora DESC";
                DataTable dt = fnGraphDataResults.GetTable();

                foreach (DataRow dr in dt.Rows)
                {
                    string paramJson = dr["Parametro"].ToString();
                    // A row with stored JSON is considered only when parameters were requested,
                    // and a row with empty text only when none were. Rows that mix the two cases
                    // are skipped.
                    if (paramJson != string.Empty && parameters.Count > 0)
                    {
                        // Text that is not valid JSON makes Parse throw, which ends the whole
                        // lookup with a BusinessException instead of skipping the row.
                        JObject jsonObject = JObject.Parse(paramJson);
                        bool isMatchParam = false;
                        // Every requested key must exist in the stored JSON with an equal text
                        // value, and extra stored keys are ignored. For example, stored
                        // {"a":"1","b":"2"} matches a request of {a:1}, but not {a:1,c:3}, where c
                        // is missing, and not {a:2}.
                        foreach (KeyValuePair<string, string> param in parameters)
                        {
                            if (jsonObject.ContainsKey(param.Key) && jsonObject[param.Key].ToString() == param.Value)
                            {
                                isMatchParam = true;
                            }
                            else
                            {
                                isMatchParam = false;
                                break;
                            }
                        }

                        if (isMatchParam)
                        {
                            int idGraphDataResult = (int)dr["IdGraphDataResult"];
                            // The match is read again by id, so the returned object is filled the
                            // same way as in any other GetDataResult call.
                            return GetDataResult(idGraphDataResult);
                        }
                    }
                    else if (paramJson == string.Empty  && parameters.Count == 0)
                    {
                        int idGraphDataResult = (int)dr["IdGraphDataResult"];
                        return GetDataResult(idGraphDataResult);
                    }
                }
                return null;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la información", ex);
            }
        }

        #endregion
    }
}
