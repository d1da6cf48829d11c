/*
 * Turns a Base64-encoded fingerprint image into an SDK template and verifies two templates against
 * each other. GetTemplate decodes the image and scales it to fit 357×392 while keeping its aspect
 * ratio. It draws the result onto a white 500 dpi bitmap and wraps that as an NFinger inside an
 * NSubject. It then asks the shared client from App to create the template and returns its buffer.
 * VerFingerTemplate rebuilds subjects from two template buffers, runs Verify, and packs the
 * outcome and score into a ResultInfo. The constructor triggers licensing so the client is usable.
 */
using Neurotec.Biometrics;
using Neurotec.Images;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.IO;

namespace Miratix.Biometric
{
    public class Finger
    {
        public Finger()
        {
            App.Initialize();
        }

        public byte[] GetTemplate(String finger)
        {
            byte[] template;
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(finger)))
            {
                NFinger nFinger = new NFinger();
                var defaultWidth = 357F;
                var defaultHeight = 392F;
                Brush brush = new SolidBrush(System.Drawing.Color.White);
                Image inputImage = Image.FromStream(stream);
                // The smaller ratio makes the image fit both limits. For example, a 714×392 input
                // gives min(0.5, 1.0) = 0.5, producing 357×196.
                float widthOriginHeight = Math.Min(defaultWidth / inputImage.Width , defaultHeight / inputImage.Height );
                int intWidth = (int)(inputImage.Width * widthOriginHeight);
                int intHeight = (int)(inputImage.Height * widthOriginHeight);
                Bitmap outputImage = new Bitmap(intWidth, intHeight);
                outputImage.SetResolution(500, 500);

                Graphics g = Graphics.FromImage(outputImage);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // The white fill sits under the drawn image, so any transparent input pixels come
                // out white rather than empty.
                g.FillRectangle(brush, new RectangleF(0, 0, defaultWidth, defaultHeight));
                g.DrawImage(inputImage, new System.Drawing.Rectangle(0, 0, intWidth, intHeight));
                NImage nFinger_Image = NImage.FromBitmap(outputImage);
                g.Dispose();
                brush.Dispose();
                inputImage.Dispose();
                outputImage.Dispose();
                nFinger.Image = nFinger_Image;
                NSubject subject = new NSubject();
                subject.Fingers.Add(nFinger);
                var status = App.BiometricClient.CreateTemplate(subject);

                // Any status other than Ok throws, and the status is included in the message.
                if (status != NBiometricStatus.Ok)
                {
                    throw new Exception(string.Format("The template was not extracted: {0}.", status));
                }
                template = subject.GetTemplateBuffer().ToArray();
            }

            return template;
        }


        public ResultInfo VerFingerTemplate(byte[] regTemplate, byte[] verTemplate)
        {
            ResultInfo resultInfo = new ResultInfo();
            resultInfo.RegTemplate = regTemplate;
            resultInfo.VerTemplate = verTemplate;

            NSubject subjectRegistered = NSubject.FromMemory(regTemplate);
            NSubject subjectVerify = NSubject.FromMemory(verTemplate);

            var status = App.BiometricClient.Verify(subjectRegistered, subjectVerify);
            string resStr = string.Format("Verification status: {0}", status);

            // Result is true only for an Ok status. Score stays 0 when verification fails, and
            // also when no matching result is present.
            resultInfo.Result = (status == NBiometricStatus.Ok);
            if (resultInfo.Result)
            {
                resultInfo.Score = subjectVerify.MatchingResults.FirstOrDefault()?.Score ?? 0;
            }
    
            return resultInfo;
        }
    }
}
