/*
 * Extends the format catalog with a print endpoint that renders a stored report definition to PDF
 * bytes.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using Miratix.Kernel.Common;
using Miratix.Kernel.General;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers.Kernel;
using Miratix.Web.Report;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Reporting.WebForms;

namespace Miratix.Web.Controllers.General
{
	[Route("api/kernel/general/formatos")]
	public class FormatosController : CatalogController<FormatoFacade, FormatoService, FormatoInfo>
	{
		public FormatosController() : base(new FormatoFacade())
		{ }

		[HttpGet]
		[Route("print")]
		public byte[] print()
		{
			byte[] arrayReporte = null;
			try
			{
				DataTable data = null;
				// Loads the detail of a format using the fixed arguments 1 and UBI_TEST, then
				// decodes its stored file content as UTF-8 text for LoadReportDefinition to read.
				var format = new FormatoFacade().GetDetail(SessionID, 1, "UBI_TEST", true);
				UTF8Encoding encoding = new UTF8Encoding(false);
				var src = encoding.GetString(format.Archivo.Content);
				StringReader strreader = new StringReader(src);

				var report = new LocalReport();
				report.LoadReportDefinition(strreader);

				// Registers the data source under the name Facturacion, which must match a dataset
				// name in the report definition.
				report.DataSources.Add(new ReportDataSource("Facturacion", data));

				var param = new System.Collections.Generic.List<ReportParameter>();

				report.SetParameters(param);
				// The two-argument Render overload applies half-inch margins. If HandleException
				// returns after a failure, the action returns null.
				arrayReporte = ReportRenderer.Render(report, FormatReport.PDF);
			}
			catch (Exception ex)
			{
				HandleException("Problemas al generar el informe", ex);
			}
			return arrayReporte;
		}
	}
}
