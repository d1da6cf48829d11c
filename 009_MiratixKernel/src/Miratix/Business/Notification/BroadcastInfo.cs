/*
 * Catalog entry for a broadcast. With OptOut, Json.NET serializes every public member not marked
 * ignored. The string fields start empty.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Notification
{
	[JsonObject(MemberSerialization.OptOut)]
	public class BroadcastInfo : CatalogInfo
	{
		public BroadcastInfo()
		{
			Nombre = string.Empty;
			Descripcion = string.Empty;
			Class = string.Empty;
		}
		public string Nombre { get; set; }
		public string Descripcion { get; set; }
		public int IdEnsamblado { get; set; }
		public string Class { get; set; }
	}
}
