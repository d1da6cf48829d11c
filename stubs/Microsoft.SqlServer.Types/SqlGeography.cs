// Sustituto de Microsoft.SqlServer.Types.SqlGeography: el paquete servido lanza PlatformNotSupportedException en Linux.
// Sólo los miembros que el código llama, sobre NetTopologySuite (X = longitud, Y = latitud). Es un tipo de usuario (UDT)
// como el original, para que SqlClient lo mande como parámetro (ClienteService.Update): un punto se escribe en el formato
// binario de geography de SQL Server (SRID, versión 1, propiedades 0x0C, latitud y longitud).
using System;
using System.Data.SqlTypes;
using System.IO;
using Microsoft.SqlServer.Server;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace Microsoft.SqlServer.Types
{
    [SqlUserDefinedType(Format.UserDefined, IsByteOrdered = false, MaxByteSize = -1, Name = "geography")]
    public class SqlGeography : INullable, IBinarySerialize
    {
        // Radio medio de la Tierra (WGS84) en metros, para STDistance
        private const double EarthRadius = 6371008.8;

        private Geometry geometry;

        public SqlGeography()
        {
        }

        private SqlGeography(Geometry geometry, int srid)
        {
            this.geometry = geometry;
            this.STSrid = srid;
        }

        public SqlInt32 STSrid { get; private set; }

        public static SqlGeography STPolyFromText(SqlChars polygonTaggedText, int srid)
        {
            Geometry g = new WKTReader().Read(new string(polygonTaggedText.Value));
            if (!(g is Polygon))
                throw new FormatException("El texto no describe un polígono: " + g.GeometryType);
            return new SqlGeography(g, srid);
        }

        public static SqlGeography Point(double latitude, double longitude, int srid)
        {
            return new SqlGeography(new GeometryFactory().CreatePoint(new Coordinate(longitude, latitude)), srid);
        }

        public SqlInt32 STNumPoints()
        {
            return this.geometry.NumPoints;
        }

        /// <summary>
        /// Punto n (desde 1) en el orden de la geografía
        /// </summary>
        public SqlGeography STPointN(int n)
        {
            Coordinate c = this.geometry.Coordinates[n - 1];
            return Point(c.Y, c.X, this.STSrid.Value);
        }

        public SqlDouble Lat
        {
            get { return ((Point)this.geometry).Y; }
        }

        public SqlDouble Long
        {
            get { return ((Point)this.geometry).X; }
        }

        /// <summary>
        /// Distancia en metros entre dos puntos (gran círculo)
        /// </summary>
        public SqlDouble STDistance(SqlGeography other)
        {
            double lat1 = (double)this.Lat * Math.PI / 180, lat2 = (double)other.Lat * Math.PI / 180;
            double dLat = lat2 - lat1, dLng = ((double)other.Long - (double)this.Long) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        public bool IsNull
        {
            get { return this.geometry == null; }
        }

        public static SqlGeography Null
        {
            get { return new SqlGeography(); }
        }

        public void Write(BinaryWriter w)
        {
            if (!(this.geometry is Point))
                throw new NotSupportedException("El sustituto de SqlGeography sólo serializa puntos.");
            w.Write(this.STSrid.Value);
            w.Write((byte)1);
            w.Write((byte)0x0C);
            w.Write((double)this.Lat);
            w.Write((double)this.Long);
        }

        public void Read(BinaryReader r)
        {
            int srid = r.ReadInt32();
            r.ReadByte();
            if ((r.ReadByte() & 0x08) == 0)
                throw new NotSupportedException("El sustituto de SqlGeography sólo lee puntos.");
            double lat = r.ReadDouble();
            this.geometry = new GeometryFactory().CreatePoint(new Coordinate(r.ReadDouble(), lat));
            this.STSrid = srid;
        }
    }
}
