/*
 * Keeps the dbo.RemitentesMail catalog of senders, each with a display name, an address and the ID
 * of an SMTP server, and sends mail on their behalf. GetDetail and Update map those three columns
 * around the base calls. SendMail looks the server up through ServidorSMTPService's cache and
 * configures a Chilkat MailMan with its host, port, credentials and SSL flag. It then writes the
 * sender into From and sends, turning each failure into a BusinessException.
 */
using Miratix.Kernel.Business;
using System;
using System.Data;

namespace Miratix.Kernel.General
{
    /// <summary>
    /// Catálogo de remitentes de correo (dbo.RemitentesMail); envía correos por el servidor SMTP del remitente.
    /// </summary>
    public class RemitenteMailService : CatalogService<RemitenteMailInfo>
    {
        /// <summary>
        /// The base constructor receives only the schema, table and session. The shorter
        /// constructors chain down to this one with null for the missing connection or transaction.
        /// </summary>
        public RemitenteMailService(System.Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
            : base("dbo", "RemitentesMail", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public RemitenteMailService(System.Guid sessionID, System.Data.IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public RemitenteMailService(System.Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal RemitenteMailService()
            : this(Guid.Empty)
        {
        }

        #region Methods

        public override void GetDetail(int idRemitenteMail, RemitenteMailInfo remitente, bool checkStatus)
        {
            base.GetDetail(idRemitenteMail, remitente, checkStatus);
            remitente.Nombre = ItemInfo["Nombre"].ToString();
            remitente.Correo = ItemInfo["Correo"].ToString();
            // The direct cast throws InvalidCastException if the column is null.
            remitente.IdServidorSMTP = (int)ItemInfo["IdServidorSMTP"];
        }

        public override RemitenteMailInfo Update(RemitenteMailInfo remitente)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = remitente.Nombre;
            SPUpdate.Parameters.Add("@Correo", DbType.String).Value = remitente.Correo;
            SPUpdate.Parameters.Add("@IdServidorSMTP", DbType.Int32).Value = remitente.IdServidorSMTP;
            return base.Update(remitente);
        }

        public override RemitenteMailInfo Create()
        {
            return new RemitenteMailInfo();
        }

        /// <summary>
        /// Envía el correo con la dirección del remitente, por su servidor SMTP.
        /// </summary>
        public void SendMail(RemitenteMailInfo remitente, Chilkat.Email email)
        {
            ServidorSMTPService servidorService = new ServidorSMTPService(SessionID, Connection, Transaction);
            ServidorSMTPInfo servidor = servidorService.GetDetailFromCache(remitente.IdServidorSMTP);

            Chilkat.MailMan mailman = new Chilkat.MailMan();
            // The component is unlocked before any SMTP setting is applied. A failed unlock stops
            // the send with a BusinessException before any network call is made.
            if (!mailman.UnlockComponent("CHILKAT_MAIL_UNLOCK_CODE"))
                throw new BusinessException("Error en licencia de componente de correo.");

            mailman.SmtpHost = servidor.HostName;
            mailman.SmtpPort = servidor.Port;
            mailman.SmtpUsername = servidor.UserName;
            mailman.SmtpPassword = servidor.Password;
            mailman.SmtpSsl = servidor.SSL;

            // From is built as the sender's name followed by the address in angle brackets,
            // replacing any From the caller had set on email.
            email.From = remitente.Nombre + " <" + remitente.Correo + ">";

            // MailMan's LastErrorText is appended to the message, so the reason the send failed
            // reaches the caller.
            if (!mailman.SendEmail(email))
                throw new BusinessException("Error al enviar el correo desde " + remitente.Correo + ": " + mailman.LastErrorText);

            // The SMTP connection is closed explicitly only when the server record asks for it.
            if (servidor.CloseConnection)
                mailman.CloseSmtpConnection();
        }

        #endregion
    }
}
