/*
 * Catalog facade for broadcasts over a BroadcastService with an empty session id.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Notification
{
	public class BroadcastFacade : CatalogFacade<BroadcastInfo, BroadcastService>
	{
		public BroadcastFacade() : base(new BroadcastService())
		{ }
	}
}
