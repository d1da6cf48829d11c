/*
 * Catalog record that wraps a security-layer SucursalInfo and adds calendar and account ids.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
	[JsonObject(MemberSerialization.OptOut)]
	public class SucursalInfo : CatalogInfo
	{
		public int IdCalendario { get; set; }

		public int IdCuenta { get; set; }

		public Miratix.Kernel.Security.SucursalInfo SucursalBase { get; set; }

		/// <summary>
		/// SucursalBase starts as a fresh instance rather than null.
		/// </summary>
		public SucursalInfo()
		{
			SucursalBase = new Miratix.Kernel.Security.SucursalInfo();
		}
	}
}
