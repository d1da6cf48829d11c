/*
 * Receiver row linking an action to a broadcast, as GetReceivers lists it.
 */
namespace Miratix.Business.Notification
{
	public class BroadcastReceiverInfo
	{
		public int IdBroadcastReceiver { get; set; }
		public int IdBroadcastAction { get; set; }
		public int IdBroadcast { get; set; }
	}
}
