// Sustituto de Chilkat.Cert (librería Chilkat, no servida) sobre X509Certificate2.
// Sólo los miembros que llama Miratix.Business.Contabilidad (certificados de sello digital).
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Chilkat
{
    public class Cert
    {
        private X509Certificate2 certificate;

        public string LastErrorText { get; private set; } = String.Empty;

        /// <summary>
        /// Carga el certificado de su contenido binario (DER o PEM). false si no es un certificado.
        /// </summary>
        public bool LoadFromBinary(byte[] data)
        {
            try
            {
                this.certificate = X509CertificateLoader.LoadCertificate(data);
                return true;
            }
            catch (Exception ex) when (ex is CryptographicException || ex is ArgumentException)
            {
                this.LastErrorText = ex.Message;
                this.certificate = null;
                return false;
            }
        }

        /// <summary>
        /// Certificado en base64 (DER), en un solo renglón.
        /// </summary>
        public string GetEncoded()
        {
            return Convert.ToBase64String(this.certificate.RawData);
        }

        /// <summary>
        /// Número de serie en hexadecimal (mayúsculas, el byte más significativo primero).
        /// </summary>
        public string SerialNumber
        {
            get { return this.certificate.SerialNumber; }
        }

        public DateTime ValidFrom
        {
            get { return this.certificate.NotBefore.ToUniversalTime(); }
        }

        public DateTime ValidTo
        {
            get { return this.certificate.NotAfter.ToUniversalTime(); }
        }
    }
}
