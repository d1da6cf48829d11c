/*
 * Catalog entry for a message source, serialized with every public member opted in. The
 * constructor sets empty strings and a blank RemitenteMail, so neither starts out null.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Kernel.Notification
{
	/// <summary>
	/// Summary description for MessageSourceInfo.
	/// </summary>
	[JsonObject(MemberSerialization.OptOut)]
	public class MessageSourceInfo : CatalogInfo
	{
		public string Nombre { get; set; }

		public string Categoria { get; set; }

		public int IdRemitenteMail { get; set; }

		public RemitenteMailInfo RemitenteMail { get; internal set; }

		public MessageSourceInfo()
		{
			Nombre = string.Empty;
			Categoria = string.Empty;
			RemitenteMail = new RemitenteMailInfo();
		}
	}
}
