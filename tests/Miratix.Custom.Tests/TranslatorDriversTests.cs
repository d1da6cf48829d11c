/*
 * Unit tests for three Translator input drivers: delimited (FileSystemDriver), fixed-width
 * (TextLineDriver) and XML (XmlFileIDriver). Each receives a parameter array with the file in
 * base64 under FileContent, plus field definitions. Each returns a DataTable with one column per
 * field Name. No database or host is used.
 */
using System;
using System.Data;
using System.Text;
using Miratix.Business.Translator;
using Xunit;

namespace Miratix.Custom.Tests
{
    /// <summary>
    /// Lectura de archivos por los drivers del Translator (el paso de entrada de la transpilación):
    /// el contenido llega en base64 en el parámetro FileContent y los campos dicen qué columna leer.
    /// </summary>
    public class TranslatorDriversTests
    {
        /// <summary>
        /// Puts the text in Value; the Delimiter test below sets DefaultValue instead, and the
        /// delimited driver still finds it there.
        /// </summary>
        static ParameterInfo Parametro(string field, string value)
        {
            return new ParameterInfo { Field = field, Value = value };
        }

        /// <summary>
        /// The text goes through UTF-8 before base64, so the accented "Pérez" only comes back
        /// intact if the driver decodes UTF-8.
        /// </summary>
        static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        [Fact]
        public void Delimitado_lee_columnas_por_orden_desde_el_renglon_inicial_y_respeta_comillas()
        {
            // A header line comes before two data lines, and the trailing newline must not yield
            // an empty third row.
            string archivo = "Folio,Cliente,Importe\n1,\"Pérez, Juan\",100.50\n2,Ana,20\n";
            ParameterInfo[] parametros = { Parametro("FileContent", Base64(archivo)), new ParameterInfo { Field = "Delimiter", DefaultValue = "," } };
            // OrderColumn is 1-based and picks the column regardless of array order, so Importe
            // reads column 3 ("100.50"). StartRow 2 skips the header line.
            FieldInfo[] campos =
            {
                new FieldInfo { Name = "Importe", OrderColumn = 3, StartRow = 2 },
                new FieldInfo { Name = "Cliente", OrderColumn = 2, StartRow = 2 },
            };

            DataTable tabla = new FileSystemDriver().Read(parametros, campos);

            Assert.Equal(2, tabla.Rows.Count);
            Assert.Equal("100.50", tabla.Rows[0]["Importe"]);
            // El delimitador dentro de comillas no separa; las comillas se conservan.
            Assert.Equal("\"Pérez, Juan\"", tabla.Rows[0]["Cliente"]);
            Assert.Equal("Ana", tabla.Rows[1]["Cliente"]);
        }

        [Fact]
        public void Delimitado_sin_delimitador_es_error_de_negocio()
        {
            // The parameter array has no Delimiter entry at all, neither as Value nor as
            // DefaultValue.
            ParameterInfo[] parametros = { Parametro("FileContent", Base64("a,b\n")) };

            var error = Assert.Throws<Miratix.Kernel.Business.BusinessException>(
                () => new FileSystemDriver().Read(parametros, new FieldInfo[0]));
            // StartsWith allows the message to carry more text after this prefix.
            Assert.StartsWith("Delimiter text not found", error.Message);
        }

        [Fact]
        public void Ancho_fijo_corta_cada_campo_de_ColumnStart_hasta_antes_de_ColumnEnd()
        {
            string archivo = "ENCABEZADO\n0001ACME      00012550\n0002BETA      00000100\n";
            ParameterInfo[] parametros = { Parametro("FileContent", Base64(archivo)) };
            // Columns are 1-based with ColumnEnd exclusive: 1..5 gives 4 characters ("0001"),
            // 5..15 gives 10 ("ACME      ") and 15..23 gives 8 ("00012550"). StartRow 2 skips
            // "ENCABEZADO".
            FieldInfo[] campos =
            {
                new FieldInfo { Name = "Folio", ColumnStart = 1, ColumnEnd = 5, StartRow = 2 },
                new FieldInfo { Name = "Nombre", ColumnStart = 5, ColumnEnd = 15, StartRow = 2 },
                new FieldInfo { Name = "Importe", ColumnStart = 15, ColumnEnd = 23, StartRow = 2 },
            };

            DataTable tabla = new TextLineDriver().Read(parametros, campos);

            Assert.Equal(2, tabla.Rows.Count);
            Assert.Equal("0001", tabla.Rows[0]["Folio"]);
            // The padding spaces stay in the value, so the driver does not trim fixed-width
            // fields.
            Assert.Equal("ACME      ", tabla.Rows[0]["Nombre"]);
            Assert.Equal("00012550", tabla.Rows[0]["Importe"]);
            Assert.Equal("0002", tabla.Rows[1]["Folio"]);
        }

        [Fact]
        public void Xml_lee_atributos_y_texto_de_elementos_por_ruta()
        {
            string archivo = "<Pagos><Pago Folio=\"1\"><Referencia>A-1</Referencia></Pago><Pago Folio=\"2\"><Referencia>B-2</Referencia></Pago><Resumen Folio=\"9\"/></Pagos>";
            ParameterInfo[] parametros = { Parametro("FileContent", Base64(archivo)) };
            // Paths run from the root element, and a final "@Name" segment reads an attribute
            // instead of element text.
            FieldInfo[] campos =
            {
                new FieldInfo { Name = "Referencia", Field = "Pagos/Pago/Referencia" },
                new FieldInfo { Name = "Folio", Field = "Pagos/Resumen/@Folio" },
            };

            DataTable tabla = new XmlFileIDriver().Read(parametros, campos);

            // The repeating Referencia path yields two rows, while the single Resumen attribute
            // fills row 0.
            Assert.Equal(2, tabla.Rows.Count);
            Assert.Equal("A-1", tabla.Rows[0]["Referencia"]);
            Assert.Equal("B-2", tabla.Rows[1]["Referencia"]);
            Assert.Equal("9", tabla.Rows[0]["Folio"]);
        }
    }
}
