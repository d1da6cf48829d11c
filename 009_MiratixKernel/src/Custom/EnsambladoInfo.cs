/*
 * Catalog item holding a display name and an assembly name, both starting as empty strings so
 * validation compares against string.Empty rather than null.
 */
using Miratix.Kernel.Business;

namespace Miratix.Kernel.Custom
{
	public class EnsambladoInfo : CatalogInfo
	{
		#region Constructores

		public EnsambladoInfo() 
		{
			Nombre = string.Empty;
			AssemblyName = string.Empty;
		}

		#endregion

		#region Propiedades

		public string Nombre { get; set; }

		public string AssemblyName { get; set; }

		#endregion

	}
}
