/*
 * Adds two session-checked list queries to the SMTP server catalog facade: the senders of one
 * server, and all servers. Each query opens a connection, builds a service bound to the session
 * and that connection, delegates the query, and closes the connection in finally.
 */
namespace Miratix.Kernel.General
{
    using System;
    using System.Data;

    using Miratix.Data;

    using Miratix.Kernel.Business;

    public class ServidorSMTPFacade : CatalogFacade<ServidorSMTPInfo, ServidorSMTPService>
    {
        #region Constructor's

        public ServidorSMTPFacade()
            : base(new ServidorSMTPService())
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the senders configured for one SMTP server. It returns null if the load fails
        /// and HandlException does not rethrow.
        /// </summary>
        public DataTable LoadRemitentes(Guid sessionID, Int32 idServidorSMTP)
        {
            this.ValidateSession(sessionID);

            DataTable remitentes = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                // A local service is built per call, so the inherited Service field is left
                // unchanged.
                ServidorSMTPService service = new ServidorSMTPService(sessionID, this.Connection);

                remitentes = service.LoadRemitentes(idServidorSMTP);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                // Closing runs on both success and failure.
                DataServices.CloseConnection(this.Connection);
            }

            return remitentes;
        }

        /// <summary>
        /// Lists all SMTP servers. It takes no filter beyond the session, and returns null on a
        /// failure swallowed by HandlException.
        /// </summary>
        public DataTable LoadList(Guid sessionID)
        {
            this.ValidateSession(sessionID);

            DataTable servidores = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                ServidorSMTPService service = new ServidorSMTPService(sessionID, this.Connection);

                servidores = service.LoadList();
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return servidores;
        }

        #endregion
    }
}
