/*
 * Defines the catalog entry for a property record, with string fields that start empty, and a
 * facade over a PropiedadService made by its parameterless constructor.
 */
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Security
{
	public class PropiedadInfo : CatalogInfo
	{
		public PropiedadInfo()
		{
			Nombre = string.Empty;
			Propiedad = string.Empty;
			DataType = string.Empty;
		}
		public string Nombre { get; set; }
		public string Propiedad { get; set; }
		public string DataType { get; set; }
	}

	public class PropiedadFacade : CatalogFacade<PropiedadInfo, PropiedadService>
	{
		public PropiedadFacade() : base(new PropiedadService())
		{ }
	}
}
