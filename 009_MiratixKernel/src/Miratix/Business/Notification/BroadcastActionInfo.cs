/*
 * Holds one broadcast action row; its string fields start empty rather than null.
 */
namespace Miratix.Business.Notification
{
	public class BroadcastActionInfo
	{
		public int IdBroadcastAction { get; set; }
		public int IdBroadcast { get; set; }
		public string Tag { get; set; }
		public string Descripcion { get; set; }
		public string Tipo { get; set; }

		public BroadcastActionInfo()
		{
			Tag = string.Empty;
			Descripcion = string.Empty;
			Tipo = string.Empty;
		}

	}
}
