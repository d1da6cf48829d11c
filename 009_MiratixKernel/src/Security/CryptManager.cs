using Chilkat;
using System;
using System.Security.Cryptography;
using System.Text;

namespace Miratix.Kernel.Security
{
    /// <summary>
    /// Esta clase se usa para encriptar y desencriptar usando el método AES256 "Rijndael".
    /// </summary>    
    public sealed class CryptManager
    {
        /// <summary>
        /// All members are static, so the private constructor keeps the class from being
        /// instantiated.
        /// </summary>
        private CryptManager(){ /*Don´t instance */}        
	
        /// <summary>
        /// Desencripta un texto usando la llave secreta definida por default
        /// </summary>
        public static string Decrypt(string text)
        {            
            // Uses the class-level default key, so only values produced by Encrypt(text) or by the
            // same key passed explicitly will decrypt here.
            return Decrypt(text, CryptManager.Key);
        }

        /// <summary>
        /// Desencripta un textro usando la llave secreta que se envia como parametro
        /// </summary>
        public static string Decrypt(string text, string key)
        {
            // Every setting below must match Encrypt exactly (algorithm, mode, key length, ASCII
            // key encoding, base64). Changing any one means stored values no longer decrypt.
            Crypt2 crypt = new Crypt2();
            crypt.UnlockComponent("CHILKAT_UNLOCK_CODE");
            crypt.CryptAlgorithm = "aes";
            crypt.CipherMode = "ecb";
            crypt.KeyLength = 256;
            crypt.SetEncodedKey(key, "ascii");
            crypt.EncodingMode = "base64";
            // The input must be base64 text, because EncodingMode is set to base64 above.
            return crypt.DecryptStringENC(text);            
        }

        /// <summary>
        /// Encripta un texto usando la llave secreta que se envia como parametro
        /// </summary>
        public static string Encrypt(string text, string key)
        {            
            // These settings mirror Decrypt. LogIn and ChangePassword compare and store values
            // produced here, so any change invalidates every stored password.
            Crypt2 crypt = new Crypt2();
            crypt.UnlockComponent("CHILKAT_UNLOCK_CODE");
            crypt.CryptAlgorithm = "aes";
            crypt.CipherMode = "ecb";
            crypt.KeyLength = 256;
            crypt.SetEncodedKey(key, "ascii");
            crypt.EncodingMode = "base64";
            return crypt.EncryptStringENC(text);            
        }

        /// <summary>
        /// Encripta un texto usando la llave secreta definida por default
        /// </summary>
        public static string Encrypt(string text)
        {            
            return Encrypt(text, CryptManager.Key);
        }

        /// <summary>
        /// Encripta un texto con menor seguridad usando la llave secreta definida por default
        /// </summary>
        public static string EncryptLowSecurity(string text, string key)
        {
            // Uses the key passed as a parameter, not the class default.
            try
            {
                byte[] KeyArray;
                byte[] Results;

                UTF8Encoding UTF8 = new UTF8Encoding();

                byte[] DecripText = UTF8.GetBytes(text);

                MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
                // MD5 always yields 16 bytes, which TripleDES accepts as its key, so a key string
                // of any length works.
                KeyArray = HashProvider.ComputeHash(UTF8.GetBytes(key));
                HashProvider.Clear();

                TripleDESCryptoServiceProvider Encrypt = new TripleDESCryptoServiceProvider();
                Encrypt.Key = KeyArray;
                Encrypt.Mode = CipherMode.ECB;
                // PKCS7 pads to the next 8-byte block. For example, 5 bytes become 8 and 8 bytes
                // become 16, and 16 bytes encode to 24 base64 characters.
                Encrypt.Padding = PaddingMode.PKCS7;

                ICryptoTransform Transform = Encrypt.CreateEncryptor();
                Results = Transform.TransformFinalBlock(DecripText, 0, DecripText.Length);
                Encrypt.Clear();

                return Convert.ToBase64String(Results, 0, Results.Length);
            }
            catch (Exception)
            {
                // Any failure, including a null text or key, reaches the caller only as this
                // generic exception.
                throw new Exception("Error al encriptar el texto");
            }
        }

        /// <summary>
        /// Desencripta un texto con menor seguridad usando la llave secreta definida por default
        /// </summary>
        public static string DecryptLowSecurity(string text, string key)
        {
            try
            {
                byte[] KeyArray;
                // Malformed base64 or a key different from the one used to encrypt ends in the
                // generic exception below.
                byte[] EncripText = Convert.FromBase64String(text);

                MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
                KeyArray = HashProvider.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                HashProvider.Clear();

                TripleDESCryptoServiceProvider Decrypt = new TripleDESCryptoServiceProvider();
                Decrypt.Key = KeyArray;
                Decrypt.Mode = CipherMode.ECB;
                Decrypt.Padding = PaddingMode.PKCS7;

                ICryptoTransform Transform = Decrypt.CreateDecryptor();
                byte[] Results = Transform.TransformFinalBlock(EncripText, 0, EncripText.Length);
                Decrypt.Clear();

                // Decoded as UTF-8 to match the encoding used by EncryptLowSecurity.
                return UTF8Encoding.UTF8.GetString(Results);
            }
            catch (Exception)
            {
                throw new Exception("Error al desencriptar el texto");
            }
        }

        // Llave de encripción
        private static string Key = "ENCRYPTION_KEY_PLACEHOLDER";
    }
}
