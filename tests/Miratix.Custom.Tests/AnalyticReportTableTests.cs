/*
 * Builds a report table from a fixed DataTable through ReportService.LoadTableInfo in two cases.
 * In one, a JSON column definition reorders, formats and styles the cells. In the other there is
 * no definition, and the data's own columns are used in their original order.
 */
using System;
using System.Data;
using System.Globalization;
using Miratix.Business.Analytic;
using Xunit;

namespace Miratix.Custom.Tests
{
    /// <summary>
    /// Armado de la tabla de un reporte (ReportService.LoadTableInfo): columnas de la definición,
    /// una celda por columna en cada renglón, con su formato y el estilo de CellRow.
    /// </summary>
    public class AnalyticReportTableTests
    {
        /// <summary>
        /// The second row has a DBNull Importe, to check how a missing value is rendered.
        /// </summary>
        static DataTable Datos()
        {
            DataTable tabla = new DataTable();
            tabla.Columns.Add("Cliente", typeof(string));
            tabla.Columns.Add("Importe", typeof(decimal));
            tabla.Rows.Add("Ana", 1234.5m);
            tabla.Rows.Add("Beto", DBNull.Value);
            return tabla;
        }

        [Fact]
        public void Con_definicion_sigue_sus_columnas_formato_y_estilo_de_celda()
        {
            CultureInfo anterior = CultureInfo.CurrentCulture;
            // The N2 format follows the current culture, so the culture is pinned to invariant to
            // get "1,234.50" from 1234.5. The finally block restores it so other tests keep their
            // culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // The definition lists Importe first with Index 0, so the column order follows the
                // definition rather than the DataTable, where Cliente comes first. Only Cliente
                // has a CellRow, and its Color ends up on Cliente's cells.
                ReportTableItem tabla = new ReportTableItem
                {
                    Definicion = "[{\"Name\":\"Importe\",\"Text\":\"Importe\",\"Index\":0,\"Visible\":true,\"Formato\":\"N2\"}," +
                                 " {\"Name\":\"Cliente\",\"Text\":\"Cliente\",\"Index\":1,\"CellRow\":{\"Color\":\"#ff0000\",\"Visible\":true}}]"
                };

                TableInfo info = new ReportService(Guid.Empty).LoadTableInfo(tabla, Datos());

                Assert.Equal(new[] { "Importe", "Cliente" }, info.Columns.ConvertAll(c => c.Name).ToArray());
                Assert.Equal(2, info.Rows.Count);
                Assert.Equal("1,234.50", info.Rows[0].Cells[0].Text);
                Assert.True(info.Rows[0].Cells[0].Visible);
                Assert.Equal("Ana", info.Rows[0].Cells[1].Text);
                Assert.Equal("#ff0000", info.Rows[0].Cells[1].Color);
                Assert.Equal(1, info.Rows[0].Cells[1].Index);
                // Un valor nulo queda como texto vacío
                Assert.Equal(string.Empty, info.Rows[1].Cells[0].Text);
                // DataIndex is the row's position in the source DataTable, here the second row.
                Assert.Equal(1, info.Rows[1].DataIndex);
            }
            finally
            {
                CultureInfo.CurrentCulture = anterior;
            }
        }

        [Fact]
        public void Sin_definicion_muestra_todas_las_columnas_de_los_datos()
        {
            // An empty ReportTableItem has no definition, so every data column is shown in
            // DataTable order.
            TableInfo info = new ReportService(Guid.Empty).LoadTableInfo(new ReportTableItem(), Datos());

            Assert.Equal(new[] { "Cliente", "Importe" }, info.Columns.ConvertAll(c => c.Name).ToArray());
            Assert.All(info.Rows[0].Cells, c => Assert.True(c.Visible));
            Assert.Equal("Ana", info.Rows[0].Cells[0].Text);
        }
    }
}
