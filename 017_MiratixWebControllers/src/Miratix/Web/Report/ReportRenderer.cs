/*
 * Renders a LocalReport to bytes as PDF or Excel, with PDF output laid out on 8.5 by 11 inch
 * pages.
 */
namespace Miratix.Web.Report
{
	public class ReportRenderer
	{
		public static byte[] Render(Microsoft.Reporting.WebForms.LocalReport report, FormatReport format, bool includeMargins)
		{
			string mimeType = string.Empty;
			string encoding = string.Empty;
			string extension = string.Empty;
			// The margin is 0.5 when includeMargins is true and zero otherwise, and it is
			// concatenated into each margin element with an in suffix.
			decimal margin = includeMargins ? new decimal(0.5) : decimal.Zero;

			string deviceInfo = "<DeviceInfo>" +
				"  <OutputFormat>PDF</OutputFormat>" +
				"  <PageWidth>8.5in</PageWidth>" +
				"  <PageHeight>11in</PageHeight>" +
				"  <MarginTop>" + margin + "in</MarginTop>" +
				"  <MarginLeft>" + margin + "in</MarginLeft>" +
				"  <MarginRight>" + margin + "in</MarginRight>" +
				"  <MarginBottom>" + margin + "in</MarginBottom>" +
			"</DeviceInfo>";
			// Starts as an empty array, so a format matching neither case returns zero bytes.
			byte[] bytes = new byte[0];
			Microsoft.Reporting.WebForms.Warning[] warnings = null;
			string[] streams = null;

			switch (format)
			{
				case FormatReport.PDF:
					bytes = report.Render("PDF", deviceInfo, out mimeType, out encoding, out extension, out streams, out warnings);
					break;
				case FormatReport.Excel:
					// Excel rendering passes no device info, so the page size and margins apply
					// only to PDF.
					bytes = report.Render("excel", null, out mimeType, out encoding, out extension, out streams, out warnings);
					break;
			}

			return bytes;
		}

		/// <summary>
		/// This overload always includes the half-inch margins.
		/// </summary>
		public static byte[] Render(Microsoft.Reporting.WebForms.LocalReport report, FormatReport format)
		{
			return Render(report, format, true);
		}
	}
}
