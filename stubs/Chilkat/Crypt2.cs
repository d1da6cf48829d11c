// Sustituto de Chilkat.Crypt2 (librería Chilkat, no servida): cifrado simétrico sobre System.Security.Cryptography.
// Sólo los miembros que llama Miratix.Kernel.Security.CryptManager. UnlockComponent es una comprobación de licencia:
// siempre contesta false (no hay clave); el código que la llama decide qué hacer con ese resultado.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Chilkat
{
    public class Crypt2
    {
        private byte[] secretKey = new byte[0];

        public Crypt2()
        {
            this.CryptAlgorithm = "aes";
            this.CipherMode = "cbc";
            this.KeyLength = 128;
            this.EncodingMode = "base64";
            this.LastErrorText = String.Empty;
        }

        public string CryptAlgorithm { get; set; }

        public string CipherMode { get; set; }

        public int KeyLength { get; set; }

        public string EncodingMode { get; set; }

        public string LastErrorText { get; private set; }

        /// <summary>
        /// Licencia del componente: sin código de desbloqueo válido, siempre false.
        /// </summary>
        public bool UnlockComponent(string unlockCode)
        {
            this.LastErrorText = "Código de desbloqueo no válido.";
            return false;
        }

        /// <summary>
        /// Establece la llave secreta a partir de su texto en la codificación dada (sólo "ascii").
        /// </summary>
        public void SetEncodedKey(string key, string encoding)
        {
            if (!String.Equals(encoding, "ascii", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Codificación de llave no soportada: " + encoding);
            this.secretKey = Encoding.ASCII.GetBytes(key);
        }

        public string EncryptStringENC(string str)
        {
            using (SymmetricAlgorithm alg = CreateAlgorithm())
            using (ICryptoTransform t = alg.CreateEncryptor())
            {
                byte[] data = Encoding.UTF8.GetBytes(str);
                return Encode(t.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// Devuelve null si el texto no puede descifrarse (como la librería original).
        /// </summary>
        public string DecryptStringENC(string str)
        {
            try
            {
                using (SymmetricAlgorithm alg = CreateAlgorithm())
                using (ICryptoTransform t = alg.CreateDecryptor())
                {
                    byte[] data = Decode(str);
                    return Encoding.UTF8.GetString(t.TransformFinalBlock(data, 0, data.Length));
                }
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException)
            {
                this.LastErrorText = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Codifica los bytes en la codificación indicada (sólo "base64").
        /// </summary>
        public string Encode(byte[] data, string encoding)
        {
            if (!String.Equals(encoding, "base64", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Codificación no soportada: " + encoding);
            return Convert.ToBase64String(data);
        }

        private SymmetricAlgorithm CreateAlgorithm()
        {
            if (!String.Equals(this.CryptAlgorithm, "aes", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Algoritmo no soportado: " + this.CryptAlgorithm);
            if (!String.Equals(this.CipherMode, "ecb", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Modo no soportado: " + this.CipherMode);

            Aes aes = Aes.Create();
            aes.Mode = System.Security.Cryptography.CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;
            // La llave se completa con ceros (o se recorta) a KeyLength bits
            byte[] key = new byte[this.KeyLength / 8];
            Array.Copy(this.secretKey, key, Math.Min(this.secretKey.Length, key.Length));
            aes.Key = key;
            return aes;
        }

        private string Encode(byte[] data)
        {
            if (!String.Equals(this.EncodingMode, "base64", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Codificación no soportada: " + this.EncodingMode);
            return Convert.ToBase64String(data);
        }

        private byte[] Decode(string text)
        {
            if (!String.Equals(this.EncodingMode, "base64", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Codificación no soportada: " + this.EncodingMode);
            return Convert.FromBase64String(text);
        }
    }
}
