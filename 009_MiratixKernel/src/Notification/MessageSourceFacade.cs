using Miratix.Kernel.Business;

namespace Miratix.Kernel.Notification
{
	/// <summary>
	/// Summary description for MessageSourceFacade.
	/// </summary>
	public class MessageSourceFacade : CatalogFacade<MessageSourceInfo, MessageSourceService>
	{
		/// <summary>
		/// Uses the internal parameterless service, which carries an empty session ID.
		/// </summary>
		public MessageSourceFacade() : base(new MessageSourceService()){

		}
	}
}
