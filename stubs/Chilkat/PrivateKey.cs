// Sustituto de Chilkat.PrivateKey (librería Chilkat, no servida) sobre System.Security.Cryptography.RSA.
// Sólo los miembros que llama Miratix.Business.Contabilidad (llave privada del sello digital).
using System;
using System.Security.Cryptography;

namespace Chilkat
{
    public class PrivateKey
    {
        private RSA rsa;

        public string LastErrorText { get; private set; } = String.Empty;

        /// <summary>
        /// Carga una llave PKCS#8 cifrada (DER) con su contraseña. false si la contraseña o el archivo no son válidos.
        /// </summary>
        public bool LoadPkcs8Encrypted(byte[] data, string password)
        {
            try
            {
                RSA key = RSA.Create();
                key.ImportEncryptedPkcs8PrivateKey(password, data, out _);
                this.rsa = key;
                return true;
            }
            catch (Exception ex) when (ex is CryptographicException || ex is ArgumentException)
            {
                this.LastErrorText = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// La llave en el formato XML RSAKeyValue (con la parte privada).
        /// </summary>
        public string GetXml()
        {
            return this.rsa.ToXmlString(true);
        }
    }
}
