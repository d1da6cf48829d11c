using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
	/// <summary>
	/// Key/value parameter under a Path, tracked for change state.
	/// </summary>
	public class ParametroItem : TrackableItem
	{
		public int ID { get; set; }

		public string Path { get; set; }

		public string Key { get; set; }

		public string Value { get; set; }

		/// <summary>
		/// All text fields start empty, never null.
		/// </summary>
		public ParametroItem()
		{
			Path = string.Empty;
			Key = string.Empty;
			Value = string.Empty;
		}
	}
}
