/*
 * Catalog record with a name, a description, company and status ids, and a list of ParametroItem
 * key/value entries.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Miratix.Business.RH
{
	[JsonObject(MemberSerialization.OptOut)]
	public class ClaseNominaInfo : CatalogInfo
	{
		public string Nombre { get; set; }

		public string Descripcion { get; set; }

		public int IdCompania { get; set; }

		public int IdStatus { get; set; }

		public List<ParametroItem> Parametros { get; set; }

		/// <summary>
		/// Parametros starts as an empty list, so callers can add to it without a null check.
		/// </summary>
		public ClaseNominaInfo()
		{
			Nombre = string.Empty;
			Descripcion = string.Empty;
			Parametros = new List<ParametroItem>();
		}
	}
}
