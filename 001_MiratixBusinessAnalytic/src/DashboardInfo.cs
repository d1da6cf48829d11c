/*
 * Serializable models for a dashboard and the graphs placed on it. With OptOut, Json.NET writes
 * every public property unless a property is excluded.
 */
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Analytic
{
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class DashboardInfo : CatalogInfo
    {
        /// <summary>
        /// The strings and the Graphs list start out non-null, so callers can add graphs without a
        /// null check.
        /// </summary>
        public DashboardInfo()
        {
            this.Nombre = string.Empty;
            this.Descripcion = string.Empty;
            this.Tipo = string.Empty;
            this.Graphs = new List<DashboardGraphInfo>();
        }

        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public string Tipo { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        public List<DashboardGraphInfo> Graphs { get; set; }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class DashboardGraphInfo : TrackableItem
    {
        /// <summary>
        /// ID is this placement's own key. IdDashboard and IdGraph link the placement to its
        /// dashboard and to the graph it shows.
        /// </summary>
        public int ID { get; set; }
        public int IdDashboard { get; set; }
        public int IdGraph { get; set; }
        public decimal X { get; set; }
        public decimal Y { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        public GraphInfo Graph { get; set; }

        public DashboardGraphInfo() { }
    }
}
