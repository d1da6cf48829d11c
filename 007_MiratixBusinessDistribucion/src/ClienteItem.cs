/*
 * A trackable client entry holding identifying codes, a position, a distance and a ClusterID. Two
 * integer constants sit beside ClusterID.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Geolocation;

namespace Miratix.Business.Distribucion
{
    public class ClienteItem : TrackableItem
    {
        /// <summary>
        /// ClusterID is never assigned in this class, so a new item holds 0, which equals
        /// UNCLASSIFIED rather than NOISE (-1).
        /// </summary>
        public const int NOISE = -1;
        public const int UNCLASSIFIED = 0;

        public int IdCliente { get; set; }
        public string Codigo { get; set; }
        public string CodigoBarras { get; set; }
        public string Nombre { get; set; }
        public Position Posicion { get; set; }
        public double Distance { get; set; }
        public int ClusterID { get; set; }
                
    }
}
