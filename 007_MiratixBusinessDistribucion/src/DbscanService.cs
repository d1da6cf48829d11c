/*
 * Groups customers into density-based clusters and outlines each cluster with a convex hull.
 * GetClusters walks the list, and each customer not yet visited starts ExpandCluster, which grows
 * a cluster through a seed queue. GetRegion finds neighbors with a full scan using geodesic
 * distances from CalculateDistance. All state is the ClusterID field of each ClienteItem, changed
 * in place: 0 means unvisited, -1 means noise, and a positive value is a cluster id. Afterwards
 * the customers are bucketed by id, and each bucket's hull becomes a list of positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite;
using NetTopologySuite.Geometries;
using Miratix.Kernel.Geolocation;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Operation.Buffer;
using Microsoft.SqlServer.Types;

namespace Miratix.Business.Distribucion
{
    public class DbscanService
    {
        #region Public methods
        /// <summary>
        /// Expects every customer to arrive with ClusterID 0; any other value counts as already
        /// visited and is never used as a starting point. eps is compared with CalculateDistance,
        /// so it is in meters, and minPoints counts the point itself. Each GetRegion call scans
        /// every customer, so the work grows with the square of the list size.
        /// </summary>
        public static ClusteringResult GetClusters(List<ClienteItem> clientes, double eps, int minPoints)
        {
            ClusteringResult result = new ClusteringResult();

            try
            {
                // Ids start at 1 and grow only when ExpandCluster builds a cluster, so the final
                // ids run 1..N with no gaps.
                var cluster = 1;
                int maxID = 0;

                //Ejecuta DBSCAN
                for (int i = 0; i < clientes.Count; i++)
                {
                    ClienteItem p = clientes[i];
                    if (p.ClusterID == 0)
                    {
                        if (ExpandCluster(clientes, p, cluster, eps, minPoints)) cluster += 1;
                    }
                }

                // The highest id assigned, which by the numbering above equals the number of
                // clusters; an empty list or all noise gives 0 or -1 and returns the empty result.
                maxID = clientes.Count > 0 ? clientes.OrderBy(p => p.ClusterID).Last().ClusterID : 0;

                //Valida la existencia de clusters
                if (maxID < 1) return result;

                //Inicializa la lista de clusterinfo
                for (int i = 0; i < maxID; i++)
                {
                    ClusterInfo clusterItem = new ClusterInfo();
                    result.Clusters.Add(clusterItem);
                }

                //Agrupa los clientes en su cluster correspondiente
                foreach (ClienteItem c in clientes)
                {
                    // Cluster id k goes to slot k-1, so ids 1,2,1 fill slots 0,1,0. After the loop
                    // every non-positive id is -1, which is noise.
                    if (c.ClusterID > 0) result.Clusters[c.ClusterID - 1].Clientes.Add(c);
                    else result.Noise.Add(c);
                }

                //Obtiene poligonos que delimitan cada cluster
                foreach (ClusterInfo c in result.Clusters)
                {
                    //Obtiene el convex hull de cada cluster y lo agrega a la lista de poligonos
                    NetTopologySuite.Geometries.Polygon polyCluster = GetConvexHull(c.Clientes);
                    c.Area = PolygonToPointList(polyCluster);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a hull that is not a polygon, surfaces as this exception
                // with the original kept as the inner exception.
                throw new Exception("Error al generar los clusters.", ex);
            }

            return result;
        }

        /// <summary>
        /// Convierte un NetTopologySuite.Geometries.Polygon a una lista de Positions
        /// </summary>
        private static List<Miratix.Kernel.Geolocation.Position> PolygonToPointList(NetTopologySuite.Geometries.Polygon poly)
        {
            // Walks the hull ring in order, so the closing vertex repeats the first; X and Y carry
            // latitude and longitude as set in GetConvexHull.
            return poly.Coordinates.Select(c => new Miratix.Kernel.Geolocation.Position(c.X, c.Y)).ToList();
        }

        /// <summary>
        /// Genera el poligono contenedor de un conjunto de clientes
        /// </summary>
        private static NetTopologySuite.Geometries.Polygon GetConvexHull(List<ClienteItem> clientes)
        {
            try
            {
                // Latitude goes into X and longitude into Y, and PolygonToPointList reads them
                // back in the same order.
                List<NetTopologySuite.Geometries.Coordinate> cs = clientes.Select(c => new NetTopologySuite.Geometries.Coordinate(c.Posicion.lat, c.Posicion.lng)).ToList();

                GeometryFactory factory = new GeometryFactory();
                ConvexHull convex = new ConvexHull(cs.ToArray(), factory);
                // The cast holds only when the hull has area; fewer than three distinct
                // non-collinear customers give a point or a line, and the cast failure is wrapped
                // below.
                NetTopologySuite.Geometries.Polygon poly = (NetTopologySuite.Geometries.Polygon)convex.GetConvexHull(); //Genera el convex hull

                return poly;
            }
            catch (Exception ex)
            {
                throw new Exception("Error al crear el convex hull del conjunto de clientes.", ex);
            }
        }

        private static double CalculateDistance(ClienteItem p1, ClienteItem p2)
        {
            // SRID 4326 makes STDistance a geodesic distance in meters on the WGS 84 ellipsoid.
            SqlGeography geoP1 = SqlGeography.Point(p1.Posicion.lat, p1.Posicion.lng, 4326); //Convierte point a geography
            SqlGeography geoP2 = SqlGeography.Point(p2.Posicion.lat, p2.Posicion.lng, 4326);

            return geoP1.STDistance(geoP2).Value;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns every point within eps of p in list order, including p itself at distance zero,
        /// so with minPts 1 even a lone point forms a cluster.
        /// </summary>
        private static List<ClienteItem> GetRegion(List<ClienteItem> points, ClienteItem p, double eps)
        {
            List<ClienteItem> region = new List<ClienteItem>();

            for (int i = 0; i < points.Count; i++)
            {
                double distance = CalculateDistance(p, points[i]);
                if (distance <= eps) region.Add(points[i]);
            }

            return region;
        }

        /// <summary>
        /// Marks p as noise and returns false when its neighborhood is smaller than minPts.
        /// Otherwise p is a core point: its whole neighborhood takes clusterId and becomes the seed
        /// queue. For example, with minPts 3, p with neighbors a and b has a region of size 3, so
        /// p, a and b join; if a's region is p, b and c, then c is labeled and queued.
        /// </summary>
        private static bool ExpandCluster(List<ClienteItem> points, ClienteItem p, int clusterId, double eps, int minPts)
        {
            List<ClienteItem> regionPts = GetRegion(points, p, eps);
            ClienteItem tp;

            if (regionPts.Count < minPts)
            {
                p.ClusterID = -1;
                return false;
            }
            else
            {
                for (int i = 0; i < regionPts.Count; i++) regionPts[i].ClusterID = clusterId;
                // p's neighbors are already in the queue, so p itself is dropped from it.
                regionPts.Remove(p);

                while (regionPts.Count > 0)
                {
                    tp = regionPts[0];
                    List<ClienteItem> p_new = GetRegion(points, tp, eps);

                    // A seed that is not itself core stays in the cluster as a border point but
                    // adds nothing to the queue.
                    if (!(p_new.Count < minPts))
                    {
                        for (int i = 0; i < p_new.Count; i++)
                        {
                            ClienteItem np = p_new[i];
                            if (np.ClusterID == 0 || np.ClusterID == -1)
                            {
                                // Only points seen for the first time are queued; former noise
                                // points join as border points and are not expanded.
                                if (np.ClusterID == 0) regionPts.Add(np);
                                np.ClusterID = clusterId;
                            }
                        }
                    }

                    // tp was taken from index 0 and Remove finds the first matching element, so
                    // this pops the head of the queue.
                    regionPts.Remove(tp);
                }

                return true;
            }
        }
        #endregion
    }
}
