/*
 * Catalog facade for parameters, with no operations beyond those it inherits.
 */
using Miratix.Kernel.Common;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.General
{
	public class ParametroFacade : CatalogFacade<ParametroInfo, ParametroService>
	{
		public ParametroFacade()
			: base(new ParametroService())
		{ }
	}
}
