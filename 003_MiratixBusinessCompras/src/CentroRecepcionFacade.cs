/*
 * Maintains reception centers: adds and removes user access, loads the access list, and lists
 * centers by department and branch or by central. Writes wrap a single CentroRecepcionService call
 * in a transaction, while reads call a service built with the session and connection only. The
 * connection opened into the inherited Connection member is closed in finally.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;

namespace Miratix.Business.Compras
{
    public class CentroRecepcionFacade : CatalogFacade<CentroRecepcionInfo, CentroRecepcionService>
    {
        public CentroRecepcionFacade() : base(new CentroRecepcionService()) { }

        /// <summary>
        /// Grants a user access to a reception center, and the commit runs only if AddUser returns
        /// without throwing.
        /// </summary>
        public void AddUser(Guid sessionID, int IdCentroRecepcion, int IdUsuario)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new CentroRecepcionService(sessionID,Connection, Transaction);
                    Service.AddUser(IdCentroRecepcion,IdUsuario);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    // Runs after HandlException, and undoes whatever the service did under this
                    // transaction before it failed.
                    Transaction.Rollback();
                }
            }
            catch (Exception ex) { HandlException(ex); }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Removes a user's access to a reception center under its own transaction.
        /// </summary>
        public void RemoveUser(Guid sessionID, int IdCentroRecepcion,int idUsuario)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new CentroRecepcionService(sessionID, Connection, Transaction);
                    Service.RemoveUser(IdCentroRecepcion,idUsuario);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    Transaction.Rollback();
                }
            }
            catch (Exception ex) { HandlException(ex); }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }


        /// <summary>
        /// Starts from an empty DataTable rather than null; a successful load replaces it with the
        /// service's table, so after a handled failure callers get an empty table with no columns.
        /// </summary>
        public DataTable LoadAccess(Guid sessionID, int IdCentroRecepcion)
        {
            ValidateSession(sessionID);
            DataTable Data = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                // Assigned to the inherited Service member, whereas the list methods below use a
                // local variable.
                Service = new CentroRecepcionService(sessionID, Connection);
                Data = Service.LoadAccess(IdCentroRecepcion);
            }
            catch (Exception ex) { HandlException(ex); }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return Data;
        }


        /// <summary>
        /// Lists reception centers for a department within a branch, passing department first and
        /// branch second to the service.
        /// </summary>
        public DataTable LoadListByDepartamentoUser(Guid sessionID, int IdDepartamento,int IdSucursal)
        {
            ValidateSession(sessionID);
            DataTable Data = null;
            try
            {
                Connection = DataServices.OpenConnection();
                CentroRecepcionService oService = new CentroRecepcionService(sessionID, Connection);
                Data = oService.LoadListByDepartamentoUser(IdDepartamento,IdSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(Connection); }
            return Data;
        }

        /// <summary>
        /// Lists the reception centers linked to a central, or returns null after a handled
        /// failure.
        /// </summary>
        public DataTable LoadListByCentral(Guid sessionID, int idCentral)
        {
            ValidateSession(sessionID);
            DataTable Data = null;
            try
            {
                Connection = DataServices.OpenConnection();
                CentroRecepcionService oService = new CentroRecepcionService(sessionID, Connection);
                Data = oService.LoadListByCentral(idCentral);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(Connection); }
            return Data;
        }

    }




}
