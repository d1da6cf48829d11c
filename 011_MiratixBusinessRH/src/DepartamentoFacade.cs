/*
 * Exposes department operations by wrapping DepartamentoService calls in per-call connection
 * handling. Each public method first runs ValidateSession, then opens a connection into the
 * inherited Connection member, builds a service bound to it, delegates the work, and closes the
 * connection in finally whatever the outcome. Exceptions are passed to HandlException; if that
 * returns, the method yields its initial value. Only AccesosUpdate adds a transaction, so its
 * delete-then-insert sequence commits or rolls back as one unit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Kernel.Common;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Connection, Transaction and Service are inherited members that each call reassigns, rather
    /// than locals.
    /// </summary>
    public class DepartamentoFacade : HierarchyFacade<DepartamentoInfo, DepartamentoService>
    {

        public DataTable LoadList(Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);

            DataTable dt = null;

            try
            {
                Connection = DataServices.OpenConnection();
                // Replaces the service given at construction, which has an empty session ID and no
                // connection, with one bound to the connection just opened.
                base.Service = new DepartamentoService(sessionID, Connection);
                dt = this.Service.LoadList(idSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            // Stays null when the service call threw and HandlException returned.
            return dt;
        }

        public List<DepartamentoAcceso> LoadAccesos(Guid sessionID, int idUsuario)
        {
            ValidateSession(sessionID);

            // Starts as an empty list, so a failure that HandlException absorbs yields an empty
            // list rather than null.
            List<DepartamentoAcceso> departamentoAccesos = new List<DepartamentoAcceso>();

            try
            {
                Connection = DataServices.OpenConnection();
                base.Service = new DepartamentoService(sessionID, Connection);
                departamentoAccesos = this.Service.LoadAccesos(idUsuario);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return departamentoAccesos;
        }

        public void AccesosUpdate(Guid sessionID, int idUsuario, List<DepartamentoAcceso> departamentosAccesos)
        {
            ValidateSession(sessionID);
            

            try
            {
                Connection = DataServices.OpenConnection();

                try
                {
                    // The transaction spans the delete of the user's existing accesses and every
                    // insert, so a failure part-way leaves the previous accesses in place.
                    Transaction = Connection.BeginTransaction();
                    this.Service = new DepartamentoService(sessionID, Connection, Transaction);
                    base.Service.AccesosUpdate(idUsuario, departamentosAccesos);

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Undoes the partial delete and inserts before the exception is handed on.
                    Transaction.Rollback();
                    HandlException(ex);
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner block, such as opening the connection, and
                // anything the inner catch lets escape.
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        public List<DepartamentoItem> SearchKeyWordWithAccess(Guid sessionID, int idBranch, string keyword)
        {
            ValidateSession(sessionID);

            List<DepartamentoItem> c = null;
            
            try
            {
                Connection = DataServices.OpenConnection();
                // Uses a local service instead of the inherited Service member; the delegation is
                // otherwise the same.
                DepartamentoService s = new DepartamentoService(sessionID, Connection);
                c = s.SearchKeyWordWithAccess(idBranch, keyword);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return c;
        }

        public List<DepartamentoInfo> NodesWithAccess(Guid sessionID, int idBranch)
        {
            ValidateSession(sessionID);

            List<DepartamentoInfo> c = null;

            try
            {
                Connection = DataServices.OpenConnection();
                DepartamentoService s = new DepartamentoService(sessionID, Connection);
                c = s.NodesWithAccess(idBranch);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return c;
        }

        public DepartamentoFacade()
            : base(new DepartamentoService())
        {
        }
    }
}
