/*
 * Catalog record with a name, an Afectador string, an account mask and the Negativo and IsEmpleado
 * flags.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
	[JsonObject(MemberSerialization.OptOut)]
	public class ConceptosFichasInfo : CatalogInfo
	{
		public string Nombre { get; set; }

		public string Afectador { get; set; }

		public string MascaraCuenta { get; set; }

		public bool Negativo { get; set; }

		public bool IsEmpleado { get; set; }

		/// <summary>
		/// Only Nombre and Afectador start empty; MascaraCuenta stays null until set.
		/// </summary>
		public ConceptosFichasInfo()
		{
			Nombre = string.Empty;
			Afectador = string.Empty;
		}
	}
}
