/*
 * Serves Caja list queries and access and chequera changes to callers that pass a session id. Each
 * public method checks the session, opens a connection into the inherited Connection property,
 * builds a fresh CajaService for that session and connection, makes one call on it and closes the
 * connection in a finally block. Reads run without a transaction; each write begins one on the
 * same connection, commits after the service call and rolls back if that call fails. Caught
 * exceptions are passed to HandlException.
 */
using System;
using System.Data;

using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Tesoreria
{
    public class CajaFacade : CatalogFacade<CajaInfo,CajaService>
    {
        /// <summary>
        /// The base class gets a CajaService with no session or connection; each method below
        /// builds its own service for the caller's session.
        /// </summary>
        public CajaFacade()
            : base(new CajaService())
        {
        }

        /// <summary>
        /// Returns the Caja list for the session's own user and branch, since CajaService.LoadList
        /// takes both from the session and not from arguments.
        /// </summary>
        public DataTable LoadList(Guid sessionID)
        {
            ValidateSession(sessionID);
            DataTable dataTable = null;
            try
            {
                // Connection is shared by every method of this instance, so each call replaces the
                // previous value; the finally block closes whatever is stored there.
                Connection = DataServices.OpenConnection();
                CajaService service = new CajaService(sessionID, Connection);
                dataTable = service.LoadList();
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            // Stays null when the service call fails and HandlException returns without throwing.
            return dataTable;
        }

        public DataTable ChequerasList(Guid sessionID, int IdCaja)
        {
            ValidateSession(sessionID);
            DataTable dataTable = null;
            try
            {
                Connection = DataServices.OpenConnection();
                CajaService service = new CajaService(sessionID, Connection);
                dataTable = service.ChequerasList(IdCaja);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dataTable;
        }

        /// <summary>
        /// Unlike LoadList, the branch comes from the caller, while the user still comes from the
        /// session.
        /// </summary>
        public DataTable LoadListByUser(Guid sessionID, int IdSucursal)
        {
            ValidateSession(sessionID);
            DataTable dataTable = null;
            try
            {
                Connection = DataServices.OpenConnection();
                CajaService service = new CajaService(sessionID, Connection);
                dataTable = service.LoadListByUser(IdSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dataTable;
        }

        public DataTable LoadCajasAccesos(Guid sessionID, int idCaja)
        {
            ValidateSession(sessionID);
            DataTable table = null;
            try
            {
                Connection = DataServices.OpenConnection();
                CajaService service = new CajaService(sessionID, Connection);
                table = service.LoadCajasAccesos(idCaja);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return table;
        }

        /// <summary>
        /// The nested try separates two failure points: the inner catch handles errors after the
        /// transaction begins and rolls it back, while the outer catch covers OpenConnection
        /// failing, when no transaction exists yet.
        /// </summary>
        public void InsertarAcceso(Guid sessionID, int idCaja, int idUsuario)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    // Passing the transaction lets the service's stored procedure run inside it,
                    // so the Commit below covers that insert.
                    CajaService service = new CajaService(sessionID, Connection, Transaction);
                    service.InsertarAcceso(idCaja, idUsuario);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Undoes the service call before the error is handed on; the outer finally
                    // still closes the connection.
                    Transaction.Rollback();
                    HandlException(ex);
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Follows the same open, transact, commit or roll back sequence as InsertarAcceso.
        /// </summary>
        public void RemoverAcceso(Guid sessionID, int idCaja, int idUsuario)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    CajaService service = new CajaService(sessionID, Connection, Transaction);
                    service.RemoverAcceso(idCaja, idUsuario);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    HandlException(ex);
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Unlinks one chequera from a Caja in its own transaction, with the same sequence as
        /// InsertarAcceso.
        /// </summary>
        public void RemoverChequera(Guid sessionID, int idCaja, int idChequera)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    CajaService service = new CajaService(sessionID, Connection, Transaction);
                    service.RemoverChequera(idCaja, idChequera);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    HandlException(ex);
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }
    }
}
