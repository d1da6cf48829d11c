/*
 * Catalog record for a device with a name, an IMEI and an employee code.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
	[JsonObject(MemberSerialization.OptOut)]
	public class DispositivoNixtlaInfo : CatalogInfo
	{
		public string Nombre { get; set; }

		public string IMEI { get; set; }

		public string CodigoEmpleado { get; set; }

		/// <summary>
		/// CodigoEmpleado is not initialized here and stays null until set, unlike Nombre and IMEI.
		/// </summary>
		public DispositivoNixtlaInfo()
		{
			Nombre = string.Empty;
			IMEI = string.Empty;
		}
	}
}
