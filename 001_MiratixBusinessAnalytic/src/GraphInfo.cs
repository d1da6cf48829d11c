/*
 * Serializable models for a graph definition: its query link, chart type, dimension, measures and
 * parameters, plus holders for an async task and a data result. GraphParameterInfo.Name and
 * Default feed the parameter merge in GraphFacade. GraphDataResultInfo is the stored output of one
 * query run, with its parameters and its table kept as JSON text.
 */
using System;
using System.Collections.Generic;

using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Newtonsoft.Json;

namespace Miratix.Business.Analytic
{
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class GraphInfo : CatalogInfo
    {
        /// <summary>
        /// Both lists start empty, so GraphFacade can iterate Parameters without a null check.
        /// </summary>
        public GraphInfo()
        {
            this.Nombre = string.Empty;
            this.Descripcion = string.Empty;
            this.GraphType = string.Empty;
            this.Dimension = string.Empty;
            this.Measures = new List<GraphMeasureInfo>();
            this.Parameters = new List<GraphParameterInfo>();
        }

        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public int IdQuery { get; set; }
        public string GraphType { get; set; }
        public string Dimension { get; set; }
        public QueryInfo Query { get; set; }
        public AsyncTaskInfo AsyncTask { get; set; }
        public GraphDataResultInfo DataResult { get; set; }
        public List<GraphMeasureInfo> Measures { get; set; }
        public List<GraphParameterInfo> Parameters { get; set; }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class GraphMeasureInfo : TrackableItem
    {
        public int ID { get; set; }
        public int IdGraph { get; set; }

        public string Measure { get; set; }

        public GraphMeasureInfo()
        {
            this.Measure = string.Empty;
        }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class GraphParameterInfo : TrackableItem
    {
        public int ID { get; set; }
        public string Label { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Default { get; set; }
        public string Value { get; set; }
        public int IdQuery { get; set; }
        public int IdGraph { get; set; }

        /// <summary>
        /// Default starts as the empty string, so a parameter with no default reaches the query as
        /// empty text.
        /// </summary>
        public GraphParameterInfo()
        {
            this.Label = string.Empty;
            this.Name = string.Empty;
            this.Type = string.Empty;
            this.Default = string.Empty;
            this.Value = string.Empty;
        }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class GraphDataResultInfo
    {
        public int IdGraphDataResult { get; set; }
        /// <summary>
        /// Fecha holds the day of the run, and Hora holds the exact moment including its offset.
        /// GetDataResult looks results up by day.
        /// </summary>
        public DateTime Fecha { get; set;}
        public DateTimeOffset Hora { get; set; }
        public int IdGraph { get; set; }
        public string Parameters { get; set; }
        /// <summary>
        /// Content holds the query's DataTable as serialized by Json.NET, or stays empty when the
        /// query returned no table.
        /// </summary>
        public string Content { get; set; }

        public GraphDataResultInfo()
        {
            this.Parameters = string.Empty;
            this.Content = string.Empty;
        }
    }
}
