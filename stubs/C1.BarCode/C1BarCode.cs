// Sustituto de C1.Win.C1BarCode (ComponentOne, no servido): C1QRCode y C1BarCode con los miembros que llama
// Miratix.Business.Utils.Barcode.CodeGenerator; el código se genera con ZXing.Net.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZXing;
using ZXing.Common;

namespace C1.Win.C1BarCode
{
    public enum CodeTypeEnum
    {
        Code128
    }

    public class C1QRCode : IDisposable
    {
        public string Text { get; set; }

        public Image GetImage(ImageFormat format, int width, int height)
        {
            return Barcode.Render(BarcodeFormat.QR_CODE, this.Text, format, width, height);
        }

        public void Dispose() { }
    }

    public class C1BarCode : IDisposable
    {
        public CodeTypeEnum CodeType { get; set; }

        public string Text { get; set; }

        public Image GetImage(ImageFormat format, int width, int height)
        {
            return Barcode.Render(BarcodeFormat.CODE_128, this.Text, format, width, height);
        }

        public void Dispose() { }
    }

    internal static class Barcode
    {
        /// <summary>
        /// Genera el código del tamaño pedido y lo devuelve como imagen en el formato pedido.
        /// </summary>
        internal static Image Render(BarcodeFormat barcodeFormat, string text, ImageFormat format, int width, int height)
        {
            BarcodeWriter writer = new BarcodeWriter
            {
                Format = barcodeFormat,
                Options = new EncodingOptions { Width = width, Height = height, Margin = 0 }
            };
            using (Bitmap bitmap = writer.Write(text))
            {
                MemoryStream stream = new MemoryStream();
                bitmap.Save(stream, format);
                stream.Position = 0;
                return Image.FromStream(stream);
            }
        }
    }
}
