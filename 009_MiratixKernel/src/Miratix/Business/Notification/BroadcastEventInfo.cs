/*
 * Holds one broadcast event row, as read and saved by BroadcastService. Reference and ErrorText
 * start empty, and the dates keep DateTimeOffset's default until set.
 */
using System;

namespace Miratix.Business.Notification
{
	public class BroadcastEventInfo
	{
		public int IdBroadcastEvent { get; set; }
		public int IdBroadcastAction { get; set; }
		public string Reference { get; set; }
		public DateTimeOffset CreateDate { get; set; }
		public DateTimeOffset StartDate { get; set; }
		public DateTimeOffset EndDate { get; set; }
		public bool Error { get; set; }
		public string ErrorText { get; set; }
		public bool Completed { get; set; }

		public BroadcastEventInfo()
		{
			Reference = string.Empty;
			ErrorText = string.Empty;
		}
	}
}
