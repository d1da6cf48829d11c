/*
 * Converts between SQL Server geography polygons and a list of latitude/longitude positions. Load
 * either parses well-known text with SRID 4326 or takes an SqlGeography directly, and copies each
 * point into Vertices. GetGeographyString and its static counterpart write the vertices back as
 * POLYGON well-known text, longitude first. They close the ring by repeating the first vertex.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlTypes;
using System.Globalization;
using Microsoft.SqlServer.Types;

namespace Miratix.Kernel.Geolocation
{
    public class Polygon
    {
        /// <summary>
        /// Geography most recently passed to Load.
        /// </summary>
        private SqlGeography Area;

        public Polygon()
        {
            this.Vertices = new List<Position>();
        }


        public Polygon(SqlGeography area):this()
        {
            Area = area;
            Load(area);
        }

        public Polygon(string area) : this()
        {
            Load(area);
        }

        public List<Position> Vertices { get; set; }

        public void Load(string area)
        {
            SqlChars points = new SqlChars((SqlString)(area));
            SqlGeography geography = SqlGeography.STPolyFromText(points, 4326);
            Load(geography);
        }

        public void Load(SqlGeography area)
        {
            this.Area = area;
            this.Vertices = new List<Position>();
            // STPointN is 1-based, so the loop runs from 1 through STNumPoints inclusive.
            for (int i = 1; i <= this.Area.STNumPoints(); i++)
            {
                SqlGeography punto = this.Area.STPointN(i);
                // Lat and Long are SqlDouble; latitude goes first into Position.
                Position vertice = new Position((double)punto.Lat, (double)punto.Long);
                this.Vertices.Add(vertice);
            }
        }

        public string GetGeographyString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("POLYGON((");
            for (int i = 0; i < this.Vertices.Count; i++)
            {
                // InvariantCulture keeps "." as the decimal separator whatever the thread culture.
                string latitud = this.Vertices[i].lat.ToString(CultureInfo.InvariantCulture);
                string longitud = this.Vertices[i].lng.ToString(CultureInfo.InvariantCulture);
                // Well-known text lists longitude before latitude.
                builder.Append(longitud);
                builder.Append(" ");
                builder.Append(latitud);
                builder.Append(", ");
            }
            // Example: vertices (lat 10, lng 20), (11, 20), (11, 21) give "POLYGON((20 10, 20 11,
            // 21 11, 20 10))". An empty Vertices list throws here.
            builder.Append(this.Vertices[0].lng.ToString(CultureInfo.InvariantCulture));
            builder.Append(" ");
            builder.Append(this.Vertices[0].lat.ToString(CultureInfo.InvariantCulture));
            builder.Append("))");
            return builder.ToString();
        }

        /// <summary>
        /// Builds the same text from a given list without touching any instance; an empty list
        /// throws at path[0].
        /// </summary>
        public static string GetGeographyString(List<Position> path)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("POLYGON((");
            for (int i = 0; i < path.Count; i++)
            {
                Position pos = path[i];
                string latitud = pos.lat.ToString(CultureInfo.InvariantCulture);
                string longitud = pos.lng.ToString(CultureInfo.InvariantCulture);
                builder.Append(longitud);
                builder.Append(" ");
                builder.Append(latitud);
                builder.Append(", ");
            }
            Position position = path[0];
            builder.Append(position.lng.ToString(CultureInfo.InvariantCulture));
            builder.Append(" ");
            builder.Append(position.lat.ToString(CultureInfo.InvariantCulture));
            builder.Append("))");
            return builder.ToString();
        }
    }
 
}
