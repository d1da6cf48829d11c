/*
 * Catalog record with a name, a class name string and an assembly, given both by id and as an
 * EnsambladoInfo.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Custom;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
	[JsonObject(MemberSerialization.OptOut)]
	public class FirmwareInfo : CatalogInfo
	{
		public string Nombre { get; set; }

		public string Clase { get; set; }

		public int IdEnsamblado { get; set; }

		public EnsambladoInfo Ensamblado { get; set; }

		/// <summary>
		/// Ensamblado is not created here and stays null until set.
		/// </summary>
		public FirmwareInfo()
		{
			Nombre = string.Empty;
			Clase = string.Empty;
		}
	}
}
