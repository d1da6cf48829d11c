/*
 * Kernel rule tests that need no database: deterministic, reversible encryption; the business
 * error for ZIP extraction; SearchManager's parameterized SQL filter and its in-memory filter;
 * polygon WKT round trip; amounts written as words; and a QR code generated and decoded again with
 * ZXing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Business.Utils;
using Miratix.Kernel.Business;
using Miratix.Kernel.Geolocation;
using Miratix.Kernel.Search;
using Miratix.Kernel.Security;
using Xunit;

namespace Miratix.Kernel.Tests
{
    /// <summary>
    /// Reglas del kernel que no necesitan base de datos ni estado del servidor.
    /// </summary>
    public class ReglasTests
    {
        [Fact]
        public void CryptManager_CifradoDeterministaYReversible()
        {
            // El inicio de sesión compara en SQL el password cifrado: el mismo texto debe cifrar igual siempre.
            string cifrado = CryptManager.Encrypt("secreto");
            Assert.NotEqual("secreto", cifrado);
            Assert.Equal(cifrado, CryptManager.Encrypt("secreto"));
            // A 7-character input decodes to 16 bytes of ciphertext, so any change of algorithm or
            // padding shows up here.
            Assert.Equal(16, Convert.FromBase64String(cifrado).Length);
            Assert.Equal("secreto", CryptManager.Decrypt(cifrado));
            // The second argument is a key, and a different key must give a different ciphertext
            // for the same text.
            Assert.NotEqual(cifrado, CryptManager.Encrypt("secreto", "OTRA_LLAVE"));
        }

        [Fact]
        public void FileService_ExtraerDeZipSinLicenciaFalla()
        {
            // La licencia del componente de descompresión nunca se concede: el código lo reporta como error de negocio.
            var service = new FileService(Guid.Empty);
            var zip = new Miratix.Kernel.Business.FileInfo { Content = new byte[] { 0x50, 0x4B, 0x05, 0x06 } };
            var ex = Assert.Throws<BusinessException>(() => service.ExtractImages(zip));
            Assert.Equal("Error en licencia de componente de descompresión.", ex.Message);
        }

        [Fact]
        public void SearchManager_FiltroDeServidorUsaParametrosConAlias()
        {
            var manager = new SearchManager { UseLocalCache = false };
            var conditions = new SearchConditionCollection();
            // Two conditions on the same field get distinct parameters, @Fecha and @Fecha1, by
            // adding a numeric suffix to the repeated name.
            conditions.Add("Fecha", typeof(DateTime), ConditionOperator.MayorIgual).Value = new DateTime(2024, 1, 1);
            conditions.Add("Fecha", typeof(DateTime), ConditionOperator.Menor).Value = new DateTime(2024, 2, 1);
            // The space in the field name becomes '_' in the parameter name while the column stays
            // bracketed. The quote-laden value only travels as a parameter value.
            conditions.Add("Nombre Cliente", typeof(string), ConditionOperator.Contenga).Value = "x' OR 1=1 --";

            // The filter starts with a space before WHERE and joins conditions with AND in
            // insertion order; Contenga maps to LIKE.
            Assert.Equal(" WHERE [Fecha] >= @Fecha AND [Fecha] < @Fecha1 AND [Nombre Cliente] LIKE @Nombre_Cliente",
                manager.GetSearchFilter(conditions, true));

            // Un nombre de campo que no sirve como parámetro se rechaza en lugar de llegar al SQL.
            conditions.Add("Id;DROP", typeof(int), ConditionOperator.Igual).Value = 1;
            Assert.Throws<InvalidOperationException>(() => manager.GetSearchFilter(conditions, true));
        }

        [Fact]
        public void SearchManager_FiltroLocalSobreTablaEnCache()
        {
            var data = new DataTable();
            data.Columns.Add("Nombre", typeof(string));
            data.Columns.Add("Importe", typeof(decimal));
            data.Columns.Add("Fecha", typeof(DateTime));
            // Trace: "O'N" as a prefix keeps O'Neil and O'Neil Jr, Importe > 100 drops Jr (50),
            // and Fecha >= 2024-01-01 would also drop Ramírez. One row remains, which shows the
            // apostrophe in the value does not break the local filter.
            data.Rows.Add("O'Neil", 150m, new DateTime(2024, 1, 10));
            data.Rows.Add("Pérez", 500m, new DateTime(2024, 1, 20));
            data.Rows.Add("O'Neil Jr", 50m, new DateTime(2024, 1, 5));
            data.Rows.Add("Ramírez", 900m, new DateTime(2023, 12, 1));

            var conditions = new SearchConditionCollection();
            conditions.Add("Nombre", typeof(string), ConditionOperator.InicieCon).Value = "O'N";
            conditions.Add("Importe", typeof(decimal), ConditionOperator.Mayor).Value = 100m;
            conditions.Add("Fecha", typeof(DateTime), ConditionOperator.MayorIgual).Value = new DateTime(2024, 1, 1);
            // An empty sort order leaves the surviving rows in their original order.
            var order = new SortOrderCollection();

            DataTable result = new SearchManager().Filter(data, conditions, order);

            Assert.Single(result.Rows);
            Assert.Equal("O'Neil", result.Rows[0]["Nombre"]);
        }

        [Fact]
        public void Polygon_TextoDeGeografiaIdaYVuelta()
        {
            var original = new Polygon();
            // Position takes latitude first, then longitude.
            original.Vertices = new List<Position> { new Position(20.5, -103.25), new Position(20.75, -103.5), new Position(21, -103.25) };

            string wkt = original.GetGeographyString();
            // WKT writes longitude before latitude and repeats the first vertex to close the ring,
            // so 3 vertices produce 4 points.
            Assert.Equal("POLYGON((-103.25 20.5, -103.5 20.75, -103.25 21, -103.25 20.5))", wkt);

            var cargado = new Polygon(wkt);
            // El punto que cierra el anillo también se carga como vértice.
            Assert.Equal(4, cargado.Vertices.Count);
            Assert.Equal(20.75, cargado.Vertices[1].lat);
            Assert.Equal(-103.5, cargado.Vertices[1].lng);
        }

        [Fact]
        public void Number_ImporteConLetra()
        {
            // The format code sets the letter case: "Ma" upper, "Mi" lower, "O" first letter of
            // each word when a currency is given. A currency adds parentheses, cents as nn/100 and
            // a suffix (M.N. for MXN, USD for USD).
            Assert.Equal("(UN MIL DOSCIENTOS TREINTA Y CUATRO PESOS 56/100 M.N.)", Number.ToText(1234.56m, "Ma", "MXN"));
            Assert.Equal("(Un Peso 00/100 USD)", Number.ToText(1m, "O", "USD"));
            // Without a currency there are no parentheses, the text ends with a space, and
            // "millon" carries no accent.
            Assert.Equal("un millon ", Number.ToText(1000000m, "Mi"));
            // Miles de millones con sólo centenas en los millones, y cientos de miles redondos (sin "de")
            Assert.Equal("cinco mil cien millones ", Number.ToText(5100000000m, "Mi"));
            Assert.Equal("(doscientos mil pesos 00/100 m.n.)", Number.ToText(200000m, "Mi", "MXN"));
            // Oración sin divisa: sólo la primera letra en mayúscula, y el cero se lee
            Assert.Equal(new[] { "Ciento cincuenta ", "Cero " }, new[] { Number.ToText(150m, "O"), Number.ToText(0m, "O") });
        }

        [Fact]
        public void CodeGenerator_QrDelComprobanteSeLeeDeVuelta()
        {
            string texto = "https://verificacfdi.facturaelectronica.sat.gob.mx/default.aspx?id=5C3A&re=AAA010101AAA&tt=116.00";

            using (System.Drawing.Bitmap imagen = new System.Drawing.Bitmap(Miratix.Business.Utils.Barcode.CodeGenerator.GenerateQrCode(texto)))
            {
                Assert.Equal(250, imagen.Width);
                // Pixels are copied row-major at 3 bytes each in R, G, B order, the RGB24 layout
                // given to RGBLuminanceSource. For example, pixel (2,1) in a 250-wide image starts
                // at (250+2)*3 = 756.
                byte[] rgb = new byte[imagen.Width * imagen.Height * 3];
                for (int y = 0; y < imagen.Height; y++)
                    for (int x = 0; x < imagen.Width; x++)
                    {
                        System.Drawing.Color c = imagen.GetPixel(x, y);
                        int i = (y * imagen.Width + x) * 3;
                        rgb[i] = c.R; rgb[i + 1] = c.G; rgb[i + 2] = c.B;
                    }
                ZXing.Result leido = new ZXing.BarcodeReaderGeneric().Decode(
                    new ZXing.RGBLuminanceSource(rgb, imagen.Width, imagen.Height, ZXing.RGBLuminanceSource.BitmapFormat.RGB24));
                // The decoded text must match the input exactly, including the query-string
                // characters; a failed decode yields no result and the test fails.
                Assert.Equal(texto, leido.Text);
            }
        }
    }
}
