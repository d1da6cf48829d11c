using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Geolocation;
using NetTopologySuite.Geometries;

namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// Planeación de territorios: los clientes con posición dentro de una zona, su agrupamiento con DBSCAN
    /// (DbscanService) y las células que resultan de cada grupo.
    /// </summary>
    public class TerritoryService : Service
    {
        public TerritoryService(Guid sessionID, IDbConnection connection)
            : base(sessionID, connection, null)
        {
        }

        /// <summary>
        /// Clientes con posición que caen dentro del polígono path (vértices lat/lng en orden).
        /// </summary>
        public List<ClienteItem> GetClientes(List<Miratix.Kernel.Geolocation.Position> path)
        {
            try
            {
                FunctionSQL fxClientes = new FunctionSQL("Distribution", "fxClientesPosicionesLST", Connection, Transaction);
                DataTable tabla = fxClientes.GetTable();

                List<ClienteItem> clientes = new List<ClienteItem>();
                foreach (DataRow row in tabla.Rows)
                {
                    ClienteItem cliente = new ClienteItem();
                    cliente.IdCliente = Convert.ToInt32(row["IdCliente"]);
                    cliente.Codigo = row["Codigo"].ToString();
                    cliente.CodigoBarras = row["CodigoBarras"].ToString();
                    cliente.Nombre = row["Nombre"].ToString();
                    cliente.Posicion = new Miratix.Kernel.Geolocation.Position(Convert.ToDouble(row["Latitud"]), Convert.ToDouble(row["Longitud"]));
                    cliente.ClusterID = ClienteItem.UNCLASSIFIED;
                    clientes.Add(cliente);
                }

                return FiltrarZona(clientes, path);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los clientes de la zona.", ex);
            }
        }

        /// <summary>
        /// Agrupa con DBSCAN los clientes de la zona límite: dos clientes son vecinos a no más de
        /// DistanceLimit metros, y un grupo necesita al menos MIN_CLIENTES clientes.
        /// </summary>
        public ClusteringResult GetClusters(TerritoryOptions options)
        {
            List<ClienteItem> clientes = GetClientes(options.LimitZone);
            return DbscanService.GetClusters(clientes, options.DistanceLimit, MIN_CLIENTES);
        }

        /// <summary>
        /// Una célula por grupo de clientes, con el área del grupo; los clientes que quedan como ruido no forman célula.
        /// </summary>
        public List<CelulaInfo> CalcularCelulas(TerritoryOptions options)
        {
            ClusteringResult clusters = GetClusters(options);
            List<CelulaInfo> celulas = new List<CelulaInfo>();
            int numero = 1;
            foreach (ClusterInfo cluster in clusters.Clusters)
            {
                CelulaInfo celula = new CelulaInfo();
                celula.Nombre = "Célula " + numero.ToString();
                celula.Area = cluster.Area;
                celulas.Add(celula);
                numero++;
            }
            return celulas;
        }

        /// <summary>
        /// Mínimo de clientes (el propio incluido) para que DBSCAN forme un grupo.
        /// </summary>
        public const int MIN_CLIENTES = 3;

        /// <summary>
        /// Deja los clientes cuya posición está dentro del polígono; sin polígono (menos de 3 vértices) los deja todos.
        /// </summary>
        internal static List<ClienteItem> FiltrarZona(List<ClienteItem> clientes, List<Miratix.Kernel.Geolocation.Position> path)
        {
            if (path == null || path.Count < 3)
                return clientes;

            GeometryFactory factory = new GeometryFactory();
            List<Coordinate> vertices = path.Select(p => new Coordinate(p.lat, p.lng)).ToList();
            if (!vertices[0].Equals2D(vertices[vertices.Count - 1]))
                vertices.Add(vertices[0].Copy());
            Geometry zona = factory.CreatePolygon(vertices.ToArray());

            return clientes.Where(c => zona.Covers(factory.CreatePoint(new Coordinate(c.Posicion.lat, c.Posicion.lng)))).ToList();
        }
    }
}
