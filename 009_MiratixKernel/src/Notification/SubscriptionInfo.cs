/*
 * One user's subscription to a message source, with mobile and mail delivery flags and the
 * subscribing user's details.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json;

namespace Miratix.Kernel.Notification
{
	/// <summary>
	/// Summary description for SubscriptionInfo.
	/// </summary>
	public class SubscriptionInfo : TrackableItem
	{
		public int IdUsuario { get; set; }

		[JsonProperty]
		public UsuarioInfo Subscriber { get; set; }

		public bool Movil { get; set; }

		public bool Mail { get; set; }
	}
}
