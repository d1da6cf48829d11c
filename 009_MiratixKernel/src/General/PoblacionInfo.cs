/*
 * Catalog record for a populated place, holding its name, municipality, position, altitude and
 * related codes.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Miratix.Kernel.Geolocation;
using Newtonsoft.Json;

namespace Miratix.Kernel.General
{
	public class PoblacionInfo : CatalogInfo
	{
		public string Nombre { get; set; }
		public int IdMunicipio { get; set; }

		/// <summary>
		/// JsonProperty lets Json.NET set Municipio during deserialization even though its setter
		/// is internal.
		/// </summary>
		[JsonProperty]
		public MunicipioInfo Municipio { get; internal set; }
		public Position Ubicacion { get; set; }
		public double Altitud { get; set; }
		public string Ambito { get; set; }
		public string CodigoCarta { get; set; }
		public string Referencia { get; set; }

		/// <summary>
		/// Municipio and Ubicacion are created up front so a new instance never has them null;
		/// Ambito, CodigoCarta and Referencia start null.
		/// </summary>
		public PoblacionInfo()
		{
			this.Municipio = new MunicipioInfo();
			this.Nombre = string.Empty;
			this.Ubicacion = new Position();
		}
	}
}
