// Sustituto de Microsoft.Reporting.WebForms.LocalReport/ReportDataSource/ReportParameter/Warning (ReportViewer, no servido).
// No interpreta el diseño RDLC: guarda la definición recibida y al renderizar entrega una representación simple de los
// datos que se le dieron (parámetros y renglones de cada fuente de datos): un PDF de texto para "PDF" y texto separado
// por tabuladores para cualquier otro formato. Sólo los miembros que llama el código de Miratix.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;

namespace Microsoft.Reporting.WebForms
{
    public class Warning
    {
        public string Message { get; set; }
    }

    public class ReportParameter
    {
        public ReportParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, DataTable dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        // Una vista (filtrada) se entrega como la tabla de sus filas visibles
        public ReportDataSource(string name, DataView dataSourceValue)
            : this(name, dataSourceValue.ToTable())
        {
        }

        public string Name { get; set; }

        public DataTable Value { get; set; }
    }

    public class LocalReport : IDisposable
    {
        private readonly List<ReportParameter> parameters = new List<ReportParameter>();

        public LocalReport()
        {
            DataSources = new Collection<ReportDataSource>();
        }

        public bool EnableExternalImages { get; set; }

        /// <summary>
        /// ReportPath and ReportEmbeddedResource are stored but never read, and the text from
        /// LoadReportDefinition is not used either, so the output depends only on the parameters
        /// and DataSources, while the real LocalReport loads and processes the RDLC from them.
        /// </summary>
        public string ReportPath { get; set; }

        public string ReportEmbeddedResource { get; set; }

        public Collection<ReportDataSource> DataSources { get; private set; }

        /// <summary>Texto RDLC cargado (no se interpreta).</summary>
        private string reportDefinition;

        public void LoadReportDefinition(TextReader report)
        {
            reportDefinition = report.ReadToEnd();
        }

        public void SetParameters(IEnumerable<ReportParameter> values)
        {
            foreach (ReportParameter p in values)
                SetParameters(p);
        }

        /// <summary>
        /// Any name is accepted and replaces an earlier parameter of the same name, while the real
        /// LocalReport throws when the name is not a parameter defined in the report.
        /// </summary>
        public void SetParameters(ReportParameter value)
        {
            parameters.RemoveAll(p => p.Name == value.Name);
            parameters.Add(value);
        }

        public void Refresh()
        {
        }

        public byte[] Render(string format)
        {
            string mimeType, encoding, extension;
            string[] streams;
            Warning[] warnings;
            return Render(format, null, out mimeType, out encoding, out extension, out streams, out warnings);
        }

        /// <summary>
        /// deviceInfo is ignored and streams and warnings are always empty here, and a dataset
        /// without a data source simply does not appear, whereas the real Render applies the device
        /// info, can return warnings and fails when a dataset of the report has no data source.
        /// </summary>
        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            streams = new string[0];
            warnings = new Warning[0];
            List<string> lines = GetLines();
            if (string.Equals(format, "PDF", StringComparison.OrdinalIgnoreCase))
            {
                mimeType = "application/pdf";
                encoding = null;
                fileNameExtension = "pdf";
                return TextPdf(lines);
            }
            mimeType = "text/tab-separated-values";
            encoding = "utf-8";
            fileNameExtension = "txt";
            return new UTF8Encoding(false).GetBytes(string.Join("\n", lines) + "\n");
        }

        public void Dispose()
        {
        }

        private List<string> GetLines()
        {
            var lines = new List<string>();
            foreach (ReportParameter p in parameters)
                lines.Add(p.Name + "\t" + p.Value);
            foreach (ReportDataSource source in DataSources)
            {
                lines.Add(string.Empty);
                lines.Add("[" + source.Name + "]");
                DataTable table = source.Value;
                if (table == null)
                    continue;
                var header = new List<string>();
                foreach (DataColumn column in table.Columns)
                    header.Add(column.ColumnName);
                lines.Add(string.Join("\t", header));
                foreach (DataRow row in table.Rows)
                {
                    var cells = new List<string>();
                    foreach (DataColumn column in table.Columns)
                        cells.Add(CellText(row[column]));
                    lines.Add(string.Join("\t", cells));
                }
            }
            return lines;
        }

        private static string CellText(object value)
        {
            if (value == null || value == DBNull.Value)
                return string.Empty;
            if (value is byte[])
                return "(" + ((byte[])value).Length.ToString(CultureInfo.InvariantCulture) + " bytes)";
            return Convert.ToString(value, CultureInfo.InvariantCulture).Replace("\t", " ").Replace("\r", " ").Replace("\n", " ");
        }

        /// <summary>PDF mínimo de texto (Helvetica, carta, 60 renglones por página).</summary>
        private static byte[] TextPdf(List<string> lines)
        {
            const int perPage = 60;
            var pages = new List<List<string>>();
            for (int i = 0; i < lines.Count || pages.Count == 0; i += perPage)
                pages.Add(lines.GetRange(i, Math.Min(perPage, Math.Max(0, lines.Count - i))));

            var objects = new List<string>();
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            var kids = new StringBuilder();
            for (int p = 0; p < pages.Count; p++)
                kids.Append((4 + p * 2).ToString(CultureInfo.InvariantCulture) + " 0 R ");
            objects.Add("<< /Type /Pages /Kids [" + kids.ToString().Trim() + "] /Count " + pages.Count.ToString(CultureInfo.InvariantCulture) + " >>");
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            foreach (List<string> page in pages)
            {
                var content = new StringBuilder("BT /F1 9 Tf 36 756 Td 12 TL\n");
                foreach (string line in page)
                    content.Append("(" + PdfText(line.Replace("\t", "  ")) + ") '\n");
                content.Append("ET");
                int contentObj = objects.Count + 2;
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents " + contentObj.ToString(CultureInfo.InvariantCulture) + " 0 R >>");
                objects.Add("<< /Length " + Latin1(content.ToString()).Length.ToString(CultureInfo.InvariantCulture) + " >>\nstream\n" + content + "\nendstream");
            }

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(Latin1(pdf.ToString()).Length);
                pdf.Append((i + 1).ToString(CultureInfo.InvariantCulture) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            int xref = Latin1(pdf.ToString()).Length;
            pdf.Append("xref\n0 " + (objects.Count + 1).ToString(CultureInfo.InvariantCulture) + "\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10", CultureInfo.InvariantCulture) + " 00000 n \n");
            pdf.Append("trailer\n<< /Size " + (objects.Count + 1).ToString(CultureInfo.InvariantCulture) + " /Root 1 0 R >>\nstartxref\n" + xref.ToString(CultureInfo.InvariantCulture) + "\n%%EOF\n");
            return Latin1(pdf.ToString());
        }

        private static string PdfText(string text)
        {
            var sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '(' || c == ')' || c == '\\')
                    sb.Append('\\').Append(c);
                else if (c < 32 || c > 255)
                    sb.Append('?');
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        private static byte[] Latin1(string text)
        {
            return Encoding.Latin1.GetBytes(text);
        }
    }
}
