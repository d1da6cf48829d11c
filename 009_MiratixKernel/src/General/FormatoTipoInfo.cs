/*
 * Catalog record for a format type holding its name, which starts empty, with integer constants
 * naming the cheque, fiscal receipt and ticket types.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Miratix.Kernel.Common;

namespace Miratix.Kernel.General
{
	public class FormatoTipoInfo : CatalogInfo
	{
		public class FormatoType
		{
			public const int CHEQUE = 1;
			public const int COMPROBANTEFISCAL = 2;
			public const int TICKET = 3;
		}

		public string Nombre { get; set; }

		public FormatoTipoInfo()
		{
			this.Nombre = string.Empty;
		}
	}
}
