// Sustituto de Chilkat.Rsa (librería Chilkat, no servida) sobre System.Security.Cryptography.RSA.
// Sólo los miembros que llama Miratix.Business.Contabilidad (sello digital RSA con SHA-256, PKCS#1 v1.5).
// UnlockComponent es una comprobación de licencia: siempre contesta false (no hay clave).
using System;
using System.Security.Cryptography;
using System.Text;

namespace Chilkat
{
    public class Rsa
    {
        private RSA rsa;

        public string EncodingMode { get; set; } = "base64";

        public string Charset { get; set; } = "utf-8";

        public bool LittleEndian { get; set; }

        public string LastErrorText { get; private set; } = String.Empty;

        /// <summary>
        /// Licencia del componente: sin código de desbloqueo válido, siempre false.
        /// </summary>
        public bool UnlockComponent(string unlockCode)
        {
            this.LastErrorText = "Código de desbloqueo no válido.";
            return false;
        }

        /// <summary>
        /// Importa una llave privada en XML RSAKeyValue.
        /// </summary>
        public bool ImportPrivateKey(string xml)
        {
            try
            {
                RSA key = RSA.Create();
                key.FromXmlString(xml);
                this.rsa = key;
                return true;
            }
            catch (Exception ex) when (ex is CryptographicException || ex is ArgumentException || ex is System.Xml.XmlException)
            {
                this.LastErrorText = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Firma el texto (en Charset) con el hash indicado y devuelve la firma en EncodingMode.
        /// </summary>
        public string SignStringENC(string str, string hashAlg)
        {
            HashAlgorithmName hash;
            switch (hashAlg.Replace("-", string.Empty).ToLowerInvariant())
            {
                case "sha256": hash = HashAlgorithmName.SHA256; break;
                case "sha1": hash = HashAlgorithmName.SHA1; break;
                case "sha512": hash = HashAlgorithmName.SHA512; break;
                default: throw new NotSupportedException("Algoritmo de hash no soportado: " + hashAlg);
            }
            byte[] signature = this.rsa.SignData(Encoding.GetEncoding(this.Charset).GetBytes(str), hash, RSASignaturePadding.Pkcs1);
            if (this.LittleEndian)
                Array.Reverse(signature);
            if (!String.Equals(this.EncodingMode, "base64", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Codificación no soportada: " + this.EncodingMode);
            return Convert.ToBase64String(signature);
        }
    }
}
