/*
 * Catalog record with a name, a sequence number and a type string.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
	[JsonObject(MemberSerialization.OptOut)]
	public class TiposDescuentosInfo : CatalogInfo
	{
		public string Nombre { get; set; }

		public int Secuencia { get; set; }

		public string Tipo { get; set; }

		/// <summary>
		/// Tipo is not initialized here and stays null until set.
		/// </summary>
		public TiposDescuentosInfo()
		{
			Nombre = string.Empty;
		}
	}
}
