using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
	/// <summary>
	/// Reason catalog record whose text fields start empty.
	/// </summary>
	[JsonObject(MemberSerialization.OptOut)]
	public class MotivoInfo : CatalogInfo
	{
		public string Nombre { get; set; }

		public string Descripcion { get; set; }

		public MotivoInfo()
		{
			Nombre = string.Empty;
			Descripcion = string.Empty;
		}
	}
}
