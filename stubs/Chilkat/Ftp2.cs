// Sustituto de Chilkat.Ftp2 (librería Chilkat, no servida) sobre FtpWebRequest de .NET.
// Sólo los miembros que llama Miratix.Business.Contabilidad (envío de comprobantes por FTP).
// UnlockComponent es una comprobación de licencia: siempre contesta false (no hay clave).
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Chilkat
{
    public class Ftp2
    {
        private string remoteDir = string.Empty;

        public string Hostname { get; set; } = String.Empty;

        public string Username { get; set; } = String.Empty;

        public string Password { get; set; } = String.Empty;

        public bool Passive { get; set; } = true;

        /// <summary>
        /// FtpWebRequest decide por sí mismo entre EPSV y PASV; el valor sólo se guarda.
        /// </summary>
        public bool UseEpsv { get; set; }

        public bool IsConnected { get; private set; }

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
        /// Inicia sesión en el servidor (pide el directorio de trabajo).
        /// </summary>
        public bool Connect()
        {
            this.IsConnected = Run(WebRequestMethods.Ftp.PrintWorkingDirectory, string.Empty, null);
            return this.IsConnected;
        }

        /// <summary>
        /// Cambia el directorio remoto (relativo al actual); false si no existe.
        /// </summary>
        public bool ChangeRemoteDir(string dir)
        {
            string path = Combine(this.remoteDir, dir);
            if (!Run(WebRequestMethods.Ftp.ListDirectory, path + "/", null))
                return false;
            this.remoteDir = path;
            return true;
        }

        /// <summary>
        /// Sube un archivo con el texto dado, codificado con el juego de caracteres indicado.
        /// </summary>
        public bool PutFileFromTextData(string remoteFilename, string textData, string charset)
        {
            return Run(WebRequestMethods.Ftp.UploadFile, Combine(this.remoteDir, remoteFilename), Encoding.GetEncoding(charset).GetBytes(textData));
        }

        private static string Combine(string dir, string name)
        {
            return dir == string.Empty ? name.Trim('/') : dir + "/" + name.Trim('/');
        }

        private bool Run(string method, string path, byte[] upload)
        {
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + this.Hostname + "/" + path);
                request.Method = method;
                request.Credentials = new NetworkCredential(this.Username, this.Password);
                request.UsePassive = this.Passive;
                if (upload != null)
                {
                    request.ContentLength = upload.Length;
                    using (Stream s = request.GetRequestStream())
                        s.Write(upload, 0, upload.Length);
                }
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                using (Stream s = response.GetResponseStream())
                    s.CopyTo(Stream.Null);
                return true;
            }
            catch (Exception ex) when (ex is WebException || ex is IOException || ex is UriFormatException)
            {
                this.LastErrorText = ex.Message;
                return false;
            }
        }
    }
}
