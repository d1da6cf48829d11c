/*
 * Defines a parameter's catalog record and ParametroValor, which pairs a parameter's definition
 * fields with an IdItem and a Valor string.
 */
using System;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Kernel.General
{
	/// <summary>
	/// With OptOut, Json.NET writes every public property unless marked ignored; the constructor
	/// starts the three strings empty rather than null.
	/// </summary>
	[JsonObject( MemberSerialization.OptOut )]
	public class ParametroInfo : CatalogInfo
	{
		public ParametroInfo()
		{
			this.Nombre = String.Empty;
			this.Entidad = String.Empty;
			this.Expresion = String.Empty;
		}

		public string Nombre { get; set; }

		public string Entidad { get; set; }

		public bool Requerido { get; set; }

		public string Expresion { get; set; }

		public bool Validar { get; set; }
		
	}

	/// <summary>
	/// Each property carries JsonProperty, so Json.NET includes every one of them explicitly.
	/// </summary>
	public class ParametroValor : TrackableItem
	{
		[JsonProperty]
		public int IdParametro { get; set; }

		[JsonProperty]
		public string Codigo { get; set; }

		[JsonProperty]
		public string Nombre { get; set; }

		[JsonProperty]
		public bool Requerido { get; set; }

		[JsonProperty]
		public string Expresion { get; set; }

		[JsonProperty]
		public bool Validar { get; set; }

		[JsonProperty]
		public int IdItem { get; set; }

		[JsonProperty]
		public string Valor { get; set; }
	}

	
}
