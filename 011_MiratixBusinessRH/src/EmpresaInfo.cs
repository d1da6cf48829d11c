/*
 * Catalog record that wraps a security-layer EmpresaInfo and adds account and calendar ids, a
 * Ficha amount and percentage, and a vacation range policy string.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
	[JsonObject(MemberSerialization.OptOut)]
	public class EmpresaInfo : CatalogInfo
	{
		public int IdCuenta { get; set; }

		public int IdCalendario { get; set; }

		public Miratix.Kernel.Security.EmpresaInfo EmpresaBase { get; set; }

		public decimal MontoFicha { get; set; }

		public int PorcentajeFicha { get; set; }

		public string PoliticaRangoVacacional { get; set; }

		public EmpresaInfo()
		{
			// A fresh object never has a null EmpresaBase, so its members can be read at once.
			EmpresaBase = new Miratix.Kernel.Security.EmpresaInfo();
		}
	}
}
