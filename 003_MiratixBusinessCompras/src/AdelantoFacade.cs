/*
 * Facade for AdelantoService documents; all behaviour comes from DocumentFacade.
 */
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Compras
{
	public class AdelantoFacade: DocumentFacade<AdelantoInfo, AdelantoDetail, AdelantoService>
	{
		public AdelantoFacade() : base(new AdelantoService()) {}
	}
}
