/*
 * Serves OperacionTipo lists and user access changes to callers holding a session id. Every method
 * checks the session, opens a connection into the inherited Connection property, creates an
 * OperacionTipoService for that session and connection, makes one call and closes the connection
 * in finally. The two access methods also begin a transaction, commit after the call and roll back
 * if it fails; caught errors go to HandlException.
 */
using Miratix.Kernel.Business;
using Miratix.Data;
using System;
using System.Data;

namespace Miratix.Business.Tesoreria
{
    public class OperacionTipoFacade : CatalogFacade<OperacionTipoInfo, OperacionTipoService>
    {
        public OperacionTipoFacade()
            : base(new OperacionTipoService())
        {
        }

        /// <summary>
        /// Filters by the given branch; the result stays null if the call fails and HandlException
        /// returns without throwing.
        /// </summary>
        public DataTable LoadListByUser(Guid sessionID, int IdSucursal)
        {
            ValidateSession(sessionID);
            DataTable datatable = null;
            try
            {
                Connection = DataServices.OpenConnection();
                OperacionTipoService service = new OperacionTipoService(sessionID, Connection);
                datatable = service.LoadListByUser(IdSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return datatable;
        }

        /// <summary>
        /// Lists the users with access to one OperacionTipo, without a transaction.
        /// </summary>
        public DataTable LoadAccesos(Guid sessionID, int IdOperacionTipo)
        {
            ValidateSession(sessionID);
            DataTable table = null;
            try
            {
                Connection = DataServices.OpenConnection();
                OperacionTipoService service = new OperacionTipoService(sessionID, Connection);
                table = service.LoadAccesos(IdOperacionTipo);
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
        /// The inner try begins the transaction and can roll it back; the outer catch covers
        /// OpenConnection failing before any transaction exists. The connection closes in finally
        /// either way.
        /// </summary>
        public void InsertarAcceso(Guid sessionID, int IdOperacionTipo, int IdUsuario)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    // The transaction is stored in the shared Transaction property and handed to
                    // the service, so its work falls under the Commit below.
                    Transaction = Connection.BeginTransaction();
                    OperacionTipoService service = new OperacionTipoService(sessionID, Connection, Transaction);
                    service.InsertarAcceso(IdOperacionTipo, IdUsuario);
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
        /// Same transaction sequence as InsertarAcceso, removing the access instead.
        /// </summary>
        public void RemoverAcceso(Guid sessionID, int IdOperacionTipo, int IdUsuario)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    OperacionTipoService service = new OperacionTipoService(sessionID, Connection, Transaction);
                    service.RemoverAcceso(IdOperacionTipo, IdUsuario);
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
