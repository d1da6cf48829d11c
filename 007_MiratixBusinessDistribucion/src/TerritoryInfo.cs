/*
 * Defines the data shapes for territory clustering and zone options. DbscanService fills
 * ClusterInfo and ClusteringResult, whose constructors create empty lists so the service can add
 * to them directly. TerritoryFacade passes the options classes through to TerritoryService.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Geolocation;
using System.Collections.Generic;

namespace Miratix.Business.Distribucion
{
    public class ClusterInfo
    {
        public List<ClienteItem> Clientes { get; set; }
        /// <summary>
        /// Holds the hull vertices from DbscanService, latitude first, with the first vertex
        /// repeated at the end.
        /// </summary>
        public List<Position> Area { get; set; }

        public ClusterInfo()
        {
            Clientes = new List<ClienteItem>();
            Area = new List<Position>();
        }
    }

    public class ClusteringResult
    {
        /// <summary>
        /// Slot i holds the customers of cluster id i+1.
        /// </summary>
        public List<ClusterInfo> Clusters { get; set; }
        public List<ClienteItem> Noise { get; set; }

        public ClusteringResult()
        {
            Clusters = new List<ClusterInfo>();
            Noise = new List<ClienteItem>();
        }
    }

    public class FrecuencyOptions
    {
        public int[] Days { get; set; }
        public string Color { get; set; }
        public int CustomerLimit { get; set; }
    }

    public class TerritoryOptions
    {
        public List<Position> LimitZone { get; set; }
        public Position StartPoint { get; set; }
        public List<FrecuencyOptions> Frecuencies { get; set; }
        public int DistanceLimit { get; set; }
    }
}
