/*
 * Holds one entity's catalog customisation settings, filled from database rows and serialisable to
 * JSON with Json.NET.
 */
using Newtonsoft.Json;

namespace Miratix.Kernel.Custom
{
	[JsonObject]
	public class CatalogOptions
	{
		public string Entidad { get; set; }

		public int IdEnsamblado { get; set; }

		/// <summary>
		/// The attribute lets Json.NET assign this property when deserialising, even though its
		/// setter is internal.
		/// </summary>
		[JsonProperty]
		public string Ensamblado { get; internal set; }

		public string ClaseAcciones { get; set; }

		public bool CodigoAutogenerado { get; set; }

		public bool BusquedasServidor { get; set; }

		public int TamanioPagina { get; set; }

		public bool UtilizarCache { get; set; }

		public int DuracionCache { get; set; }

		public bool LogCambios { get; set; }

		public string TipoSincronizacion { get; set; }


	}
}
