/*
 * Manages operation types and which users may use them: a per-branch list by user, the access list
 * of one type, and granting or removing access. Reads use an OperacionTipoService built with the
 * session and connection, and access changes run one service call inside a transaction on the
 * opened connection. The connection is closed in finally in both cases.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Data;

namespace Miratix.Business.Compras
{
   public class OperacionTipoFacade : CatalogFacade<OperacionTipoInfo, OperacionTipoService>
    {
        public OperacionTipoFacade() : base(new OperacionTipoService())
        {

        }

        /// <summary>
        /// No user id is passed, so only the session and branch reach the service. Returns null
        /// after a handled failure.
        /// </summary>
        public DataTable LoadListByUser(Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);
            DataTable Data = null;
            try
            {
                Connection = DataServices.OpenConnection();
                OperacionTipoService oService = new OperacionTipoService(sessionID, Connection);
                Data = oService.LoadListByUser(idSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(Connection); }
            return Data;
        }

        /// <summary>
        /// Lists the users with access to an operation type, or returns null after a handled
        /// failure.
        /// </summary>
        public DataTable LoadAccesos(Guid sessionID, int IdOperacionTipo)
        {
            ValidateSession(sessionID);
            DataTable Data = null;
            try
            {
                Connection = DataServices.OpenConnection();
                OperacionTipoService oService = new OperacionTipoService(sessionID, Connection);
                Data = oService.LoadAccesos(IdOperacionTipo);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(Connection); }
            return Data;
        }

        /// <summary>
        /// Grants a user access to an operation type inside its own transaction.
        /// </summary>
        public void InsertarAcceso(Guid sessionID, int IdOperacionTipo,int IdUsuario)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
             
                try
                {
                    Transaction = Connection.BeginTransaction();
                    OperacionTipoService oService = new OperacionTipoService(sessionID, Connection, Transaction);
                    oService.InsertarAcceso(IdOperacionTipo, IdUsuario);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback runs before HandlException here, so the transaction is undone
                    // whether or not HandlException throws.
                    Transaction.Rollback();
                    HandlException(ex);
                }
            }
            catch (Exception ex) { HandlException(ex); }
            finally { DataServices.CloseConnection(Connection); }
        }

        /// <summary>
        /// Removes a user's access to an operation type, with the same transaction and rollback
        /// order as InsertarAcceso.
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
                    OperacionTipoService oService = new OperacionTipoService(sessionID, Connection, Transaction);
                    oService.RemoverAcceso(IdOperacionTipo, IdUsuario);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Undoes the removal started on this transaction before the exception is
                    // passed to HandlException.
                    Transaction.Rollback();
                    HandlException(ex);
                }
            }
            catch (Exception ex) { HandlException(ex); }
            finally { DataServices.CloseConnection(Connection); }
        }

        


    }
}
