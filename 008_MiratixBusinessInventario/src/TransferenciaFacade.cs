/*
 * Extends the generic transfer facade with one operation that sets a transfer's destination
 * warehouse. The operation validates the session, opens a connection, runs the change inside a
 * transaction that it commits on success and rolls back on failure, and then closes the
 * connection.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Inventario
{
    public class TransferenciaFacade : DocumentFacade<TransferenciaInfo, TransferenciaDetail, TransferenciaService>
    {
        public TransferenciaFacade() : base(new TransferenciaService())
        {
        }

        public void AsignarAlmacenDestino(Guid sessionID, string idTransferencia, int idAlmacen)
        {
            // The session is validated before any connection is opened.
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    // The service is rebuilt with this session, connection and transaction so that
                    // its update joins the transaction opened just above. It replaces the facade's
                    // Service field.
                    Service = new TransferenciaService(sessionID, Connection, Transaction);
                    Service.AsignarAlmacenDestino(idTransferencia, idAlmacen);
                    Transaction.Commit();
                }
                catch (Exception e)
                {
                    // The rollback runs before the error handler, so a failed assignment leaves no
                    // partial change. The outer catch handles errors raised before this block, and
                    // finally closes the connection whether or not an error occurred.
                    Transaction.Rollback();
                    HandlException(e);
                }
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }
    }
}
