using System.Collections.Generic;
using System.Linq;
using Miratix.Business.Distribucion;
using Miratix.Kernel.Geolocation;
using Xunit;

namespace Miratix.Ventas.Tests
{
    /// <summary>
    /// Agrupamiento DBSCAN de clientes (DbscanService, planeación de territorios)
    /// </summary>
    public class DbscanTests
    {
        private static ClienteItem Cliente(int id, double lat, double lng)
        {
            return new ClienteItem { IdCliente = id, Posicion = new Position(lat, lng) };
        }

        [Fact]
        public void DosGruposCercanosYUnClienteLejanoComoRuido()
        {
            // Dos grupos de tres clientes a unas decenas de metros entre sí, a ~5 km uno del otro, y uno aislado.
            List<ClienteItem> clientes = new List<ClienteItem>
            {
                Cliente(1, 20.6700, -103.3500), Cliente(2, 20.6703, -103.3502), Cliente(3, 20.6701, -103.3505),
                Cliente(4, 20.7150, -103.3500), Cliente(5, 20.7152, -103.3503), Cliente(6, 20.7149, -103.3506),
                Cliente(7, 20.9000, -103.9000)
            };

            ClusteringResult result = DbscanService.GetClusters(clientes, 100, 3);

            Assert.Equal(2, result.Clusters.Count);
            Assert.Equal(new[] { 1, 2, 3 }, result.Clusters[0].Clientes.Select(c => c.IdCliente).OrderBy(i => i));
            Assert.Equal(new[] { 4, 5, 6 }, result.Clusters[1].Clientes.Select(c => c.IdCliente).OrderBy(i => i));
            Assert.Equal(7, Assert.Single(result.Noise).IdCliente);
            Assert.Equal(ClienteItem.NOISE, clientes.Single(c => c.IdCliente == 7).ClusterID);
            // El área de cada grupo es su envolvente convexa: un anillo cerrado con los tres clientes.
            Assert.Equal(4, result.Clusters[0].Area.Count);
            Assert.Equal(result.Clusters[0].Area.First().lat, result.Clusters[0].Area.Last().lat);
        }

        [Fact]
        public void SinVecinosSuficientesNoHayGrupos()
        {
            List<ClienteItem> clientes = new List<ClienteItem> { Cliente(1, 20.67, -103.35), Cliente(2, 20.68, -103.36) };

            ClusteringResult result = DbscanService.GetClusters(clientes, 100, 3);

            Assert.Empty(result.Clusters);
            Assert.All(clientes, c => Assert.Equal(ClienteItem.NOISE, c.ClusterID));
        }
    }
}
