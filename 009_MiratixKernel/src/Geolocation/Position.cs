/*
 * Plain latitude/longitude pair in degrees, used as a polygon vertex; the constructor takes
 * latitude first.
 */
using Miratix.Data;

namespace Miratix.Kernel.Geolocation
{
    public class Position
    {
        public Position() { }

        public Position(double latitud, double Longitud) 
        {
            this.lat = latitud;
            this.lng = Longitud;
        }

        public double lat { get; set; }
        public double lng { get; set; }
    }
}
