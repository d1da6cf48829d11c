// Sustituto de Chilkat.Email / Chilkat.MailMan (librería Chilkat, no servida) sobre System.Net.Mail.
// Sólo los miembros que el código llama. UnlockComponent es una comprobación de licencia: siempre contesta false
// (no hay clave); el código que la llama decide qué hacer con ese resultado.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace Chilkat
{
    public class Email
    {
        internal readonly List<MailAddress> To = new List<MailAddress>();
        internal readonly List<Attachment> Attachments = new List<Attachment>();
        internal bool IsHtml;

        public string Subject { get; set; } = String.Empty;

        public string Body { get; set; } = String.Empty;

        public string From { get; set; } = String.Empty;

        public string Charset { get; set; } = "utf-8";

        public string LastErrorText { get; private set; } = String.Empty;

        public bool AddTo(string friendlyName, string emailAddress)
        {
            try
            {
                this.To.Add(new MailAddress(emailAddress, friendlyName));
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException)
            {
                this.LastErrorText = ex.Message;
                return false;
            }
        }

        public void SetHtmlBody(string html)
        {
            this.Body = html;
            this.IsHtml = true;
        }

        public bool AddStringAttachment(string fileName, string content)
        {
            return AddDataAttachment2(fileName, GetEncoding().GetBytes(content ?? String.Empty), "text/plain");
        }

        public bool AddDataAttachment2(string fileName, byte[] content, string contentType)
        {
            // The contentType argument is ignored here, so the text/plain given by
            // AddStringAttachment is lost too, while Chilkat uses it as the attachment's content
            // type.
            Attachment att = new Attachment(new MemoryStream(content ?? new byte[0]), fileName);
            this.Attachments.Add(att);
            return true;
        }

        internal Encoding GetEncoding()
        {
            return String.Equals(this.Charset, "unicode", StringComparison.OrdinalIgnoreCase) ? Encoding.Unicode : Encoding.UTF8;
        }
    }

    public class MailMan
    {
        private SmtpClient client;

        public string SmtpHost { get; set; } = String.Empty;

        public int SmtpPort { get; set; } = 25;

        public string SmtpUsername { get; set; } = String.Empty;

        public string SmtpPassword { get; set; } = String.Empty;

        public bool SmtpSsl { get; set; }

        public string LastErrorText { get; private set; } = String.Empty;

        /// <summary>
        /// Licencia del componente: sin código de desbloqueo válido, siempre false.
        /// </summary>
        public bool UnlockComponent(string unlockCode)
        {
            this.LastErrorText = "Código de desbloqueo no válido.";
            return false;
        }

        public bool SendEmail(Email email)
        {
            try
            {
                if (this.client == null)
                {
                    this.client = new SmtpClient(this.SmtpHost, this.SmtpPort);
                    // SmtpClient's EnableSsl only upgrades a plain connection with STARTTLS,
                    // whereas Chilkat's SmtpSsl means implicit TLS from the first byte, so a
                    // server that expects that (often on port 465) fails here and needs its
                    // STARTTLS port instead.
                    this.client.EnableSsl = this.SmtpSsl;
                    if (!String.IsNullOrEmpty(this.SmtpUsername))
                        this.client.Credentials = new NetworkCredential(this.SmtpUsername, this.SmtpPassword);
                }

                using (MailMessage message = new MailMessage())
                {
                    message.From = new MailAddress(email.From);
                    foreach (MailAddress to in email.To)
                        message.To.Add(to);
                    message.Subject = email.Subject;
                    message.Body = email.Body;
                    message.IsBodyHtml = email.IsHtml;
                    message.BodyEncoding = email.GetEncoding();
                    foreach (Attachment att in email.Attachments)
                    {
                        att.ContentStream.Position = 0;
                        message.Attachments.Add(att);
                    }
                    this.client.Send(message);
                    message.Attachments.Clear();
                }
                return true;
            }
            catch (Exception ex)
            {
                this.LastErrorText = ex.ToString();
                return false;
            }
        }

        public bool CloseSmtpConnection()
        {
            if (this.client != null)
                this.client.Dispose();
            this.client = null;
            return true;
        }
    }
}
