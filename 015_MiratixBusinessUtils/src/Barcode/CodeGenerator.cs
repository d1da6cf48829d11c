using C1.Win.C1BarCode;

using System.Drawing;
using System.Drawing.Imaging;

using ZXing;
using ZXing.Common;
using ZXing.QrCode;


namespace Miratix.Business.Utils.Barcode
{
    public class CodeGenerator
    {
        #region QrCode

        /// <summary>
        /// Genera QR Code a partir de un texto plano
        /// </summary>
        /// <param name="text">Texto plano</param>
        /// <returns>Imagen del código QR</returns>
        public static Image GenerateQrCode(string text)
        {
            var qrcode = new C1QRCode()
            {
                Text = text
            };
            // A fixed 250 by 250 image; disposing the control afterwards leaves the returned image
            // usable, as it is returned after Dispose.
            var image = qrcode.GetImage(ImageFormat.Jpeg, 250, 250);
            qrcode.Dispose();
            return image;
        }


        public static Image GenerateQrCodeZxing(string text)
        {
            // DisableECI with UTF-8 encodes the text as UTF-8 bytes without an ECI marker in the
            // symbol.
            var encodingOptions = new QrCodeEncodingOptions
            {
                Width = 1000,
                Height = 1000,
                DisableECI = true,
                CharacterSet = "UTF-8"
            };

            // set the barcode writer
            var barcodeWriter = new BarcodeWriter
            {
                Options = encodingOptions,
                Format = BarcodeFormat.QR_CODE
            };

            // Copied into a new Bitmap so callers get a plain System.Drawing image rather than the
            // writer's own result.
            return new Bitmap(barcodeWriter.Write(text));
        }

        #endregion QrCode

        #region BarCode

        /// <summary>
        /// Genera BarCode estándar en Code128 en automático de las imágenes a partir de un texto plano
        /// </summary>
        /// <param name="text"> Texto plano </param>
        /// <returns>Imagen del código de barras</returns>
        public static Image GenerateBarCode(string text)
        {
            // Default size of 200 by 50 pixels.
            return GenerateBarCode(text, 200, 50, CodeTypeEnum.Code128);
        }

        /// <summary>
        ///  Genera BarCode estándar en Code128 en automático de las imágenes a partir de un texto plano
        /// </summary>
        /// <param name="text">Texto plano </param>
        /// <param name="width">Tamaño del ancho de imagen</param>
        /// <param name="height">Tamaño del alto de imagen</param>
        /// <returns>Imagen del código de barras</returns>
        public static Image GenerateBarCode(string text, int width, int height)
        {
            return GenerateBarCode(text, width, height, CodeTypeEnum.Code128);
        }

        /// <summary>
        /// Genera C1BarCode de las imágenes a partir de un texto plano.
        /// </summary>
        /// <param name="text">Texto plano </param>
        /// <param name="width">Tamaño del ancho de imagen</param>
        /// <param name="height">Tamaño del alto de imagen</param>
        /// <param name="codeType">Tipo de código de barra</param>
        /// <returns>Imagen del código de barras</returns>
        public static Image GenerateBarCode(string text, int width, int height, CodeTypeEnum codeType)
        {
            // The control is created only to render one image and is disposed before returning it.
            var barcode = new C1BarCode() { CodeType = codeType, Text = text };
            var image = barcode.GetImage(ImageFormat.Jpeg, width, height);
            barcode.Dispose();
            return image;
        }

        #endregion BarCode
    }
}
