/*
 * Catalog record for a document type with a name and a process string; Proceso stays null until
 * set.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
	[JsonObject(MemberSerialization.OptOut)]
	public class DocumentoTipoInfo : CatalogInfo
	{
		public string Nombre { get; set; }

		public string Proceso { get; set; }

		public DocumentoTipoInfo()
		{
			Nombre = string.Empty;
		}
	}
}
