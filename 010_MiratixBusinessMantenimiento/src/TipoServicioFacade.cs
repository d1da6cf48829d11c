/*
 * Facade entry points for the TipoServicio catalog. Each method validates the session, opens a
 * connection from DataServices, builds a TipoServicioService on it and closes the connection in
 * finally. The two reads use the connection alone. AddUser and RemoveUser open a transaction, pass
 * it to the service so its stored procedure runs inside it, then commit or roll back. Errors go to
 * HandlException; when it returns without throwing, the reads return their empty DataTable.
 */
using System;

using System.Data;

using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    public class TipoServicioFacade : CatalogFacade<TipoServicioInfo, TipoServicioService>
    {
        public DataTable LoadList(Guid sessionID)
        {
            base.ValidateSession(sessionID);

            DataTable tiposServicio = new DataTable();

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new TipoServicioService(sessionID, Connection);

                tiposServicio = Service.LoadList();

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return tiposServicio;
        }

        public DataTable LoadTipoServicioAccess(Guid sessionID, int idTipoServicio)
        {

            base.ValidateSession(sessionID);

            DataTable accesos = new DataTable();

            try
            {
                // base.Connection is the same property that the other methods set as Connection,
                // so the finally block closes this connection.
                base.Connection = DataServices.OpenConnection();
                Service = new TipoServicioService(sessionID, Connection);

                accesos = Service.LoadTipoServicioAccess(idTipoServicio);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return accesos;
        }

        public void RemoveUser(Guid sessionID, int idTipoServicio, int idUsuario)
        {
            base.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                    // The facade owns the transaction; the service only receives it and does not
                    // commit it.
                    Transaction = Connection.BeginTransaction();

                    Service = new TipoServicioService(sessionID, this.Connection, Transaction);
                    Service.RemoveUser(idTipoServicio, idUsuario);

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Failures from the service call or from Commit land here. The error is
                    // handled before the rollback, so Rollback runs only if HandlException
                    // returns.
                    HandlException(ex);
                    Transaction.Rollback();
                }

            }
            catch (Exception ex)
            {
                // Receives failures of OpenConnection and anything thrown from the inner catch
                // block.
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        public void AddUser(Guid sessionID, int idTipoServicio, int IdUsuario)
        {
            base.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();

                try
                {
                    Transaction = Connection.BeginTransaction();

                    // AddUser follows the same connection, transaction and error sequence as
                    // RemoveUser.
                    Service = new TipoServicioService(sessionID, this.Connection, Transaction);
                    Service.AddUser(idTipoServicio, IdUsuario);

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    Transaction.Rollback();
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                // Closes the connection whether the transaction was committed, rolled back or
                // never started.
                DataServices.CloseConnection(Connection);
            }
        }
        public TipoServicioFacade()
            : base(new TipoServicioService())
        { }
    }
}
