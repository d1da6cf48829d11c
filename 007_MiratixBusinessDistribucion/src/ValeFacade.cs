/*
 * Binds the generic document facade to the vale types, adding no behavior.
 */
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Distribucion
{
	public class ValeFacade : DocumentFacade<ValeInfo, ValeDetail, ValeService>
	{
		public ValeFacade() : base(new ValeService())
		{
		}
	}
}
