/*
 * Serializable models for a report, its parameters and its tables. Each parameter links to a
 * ParameterInfo, a data source and a query, and carries FieldValue and FieldLabel text. Each table
 * pairs a Definicion with the data source and query that fill it.
 */
using System.Collections.Generic;

using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Analytic
{
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class ReportInfo : CatalogInfo
    {
        public ReportInfo()
        {
            this.Nombre = string.Empty;
            this.Descripcion = string.Empty;
            // Unlike Parameters, Tables is not created here and stays null until it is assigned.
            this.Parameters = new List<ReportParameterItem>();
        }

        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public List<ReportParameterItem> Parameters { get; set; }
        public List<ReportTableItem> Tables { get; set; }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class ReportParameterItem : TrackableItem
    {
        public int ID { get; set; }
        public int IdParameter { get; set; }
        public int IdDatasource { get; set; }
        public int IdQuery { get; set; }
        public string FieldValue { get; set; }
        public string FieldLabel { get; set; }
        public bool OnlyOne { get; set; }
        public int OrderParam { get; set; }
        public ParameterInfo Parameter { get; set; }
        public QueryInfo Query { get; set; }

        public ReportParameterItem()
        {
            this.FieldValue = string.Empty;
            this.FieldLabel = string.Empty;
        }
    }

    /// <summary>
    /// This class has no JsonObject attribute, unlike the other models, so Json.NET applies its
    /// default handling to it.
    /// </summary>
    public class ReportTableItem : TrackableItem
    {
        public int ID { get; set; }
        public string Definicion { get; set; }
        public int IdDatasource { get; set; }
        public int IdQuery { get; set; }
        public QueryInfo Query { get; set; }

        public ReportTableItem()
        {
            this.Definicion = string.Empty;
        }
    }
}
