/*
 * Manages departments and their links to users, reception centers and budget categories. Each link
 * change opens a connection, begins a transaction, makes one DepartamentoService call and commits,
 * and the inner catch passes the error to HandlException and then rolls back. Reads use a service
 * built with the session and connection only, and differ in their fallback: the access,
 * reception-center and budget-category loads start from an empty DataTable, while LoadList and
 * LoadListByCentralUser start from null. The connection is closed in finally whichever path runs.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Data;

namespace Miratix.Business.Compras
{
    public class DepartamentoFacade : CatalogFacade<DepartamentoInfo, DepartamentoService>
    {
        /// <summary>
        /// The base class gets a DepartamentoService built without arguments, while the methods
        /// below build per-call instances with the session and connection.
        /// </summary>
        public DepartamentoFacade() : base(new DepartamentoService()){ }

        /// <summary>
        /// Adds a user to a department through the service's InsertaAcceso; the names differ but
        /// the department and user ids pass through in the same order.
        /// </summary>
        public void AddUser(Guid sessionID, int IdDepartamento, int IdUsuario)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    // Begun before the service is built so that the transaction can be handed to
                    // its constructor.
                    Transaction = Connection.BeginTransaction();
                    Service = new DepartamentoService(sessionID, Connection, Transaction);
                    Service.InsertaAcceso(IdDepartamento,IdUsuario);
                    // Reached only if InsertaAcceso returned; otherwise control goes to the catch
                    // and the commit is skipped.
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
        /// Removes a user from a department through the service's RemoverAcceso, inside its own
        /// transaction.
        /// </summary>
        public void RemoveUser(Guid sessionID, int IdDepartamento, int idUsuario)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new DepartamentoService(sessionID, Connection, Transaction);
                    Service.RemoverAcceso(IdDepartamento,idUsuario);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    // Runs after HandlException, undoing the work started on this transaction.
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
        /// Returns the users with access through the service's LoadAccesos, and returns an empty
        /// table with no columns if the load fails and HandlException returns.
        /// </summary>
        public DataTable LoadAccess(Guid sessionID, int IdDepartamento)
        {
            ValidateSession(sessionID);
            DataTable Data = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new DepartamentoService(sessionID, Connection);
                Data = Service.LoadAccesos(IdDepartamento);
            }
            catch (Exception ex) { HandlException(ex); }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return Data;
        }


        /// <summary>
        /// Lists the departments of a branch, or returns null after a handled failure.
        /// </summary>
        public DataTable LoadList(Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);
            DataTable Data = null;
            try
            {
                Connection = DataServices.OpenConnection();
                DepartamentoService oService = new DepartamentoService(sessionID, Connection);
                Data = oService.LoadList(idSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(Connection); }
            return Data;
        }

        /// <summary>
        /// Lists departments for a central and a branch, passed to the service in that order.
        /// </summary>
        public DataTable LoadListByCentralUser(Guid sessionID, int idCentral, int idSucursal)
        {
            ValidateSession(sessionID);
            DataTable Data = null;
            try
            {
                Connection = DataServices.OpenConnection();
                DepartamentoService oService = new DepartamentoService(sessionID, Connection);
                Data = oService.LoadListByCentralUser(idCentral, idSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(Connection); }
            return Data;
        }

        /// <summary>
        /// Links a reception center to a department in one transaction.
        /// </summary>
        public void AddCentroRecepcion(Guid sessionID, int IdDepartamento, int IdCentroRecepcion)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new DepartamentoService(sessionID, Connection, Transaction);
                    Service.AddCentroRecepcion(IdDepartamento,IdCentroRecepcion);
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
        /// Unlinks a reception center from a department, passing the third parameter straight
        /// through as the reception center id.
        /// </summary>
        public void RemoveCentroRecepcion(Guid sessionID, int IdDepartamento, int IdCenttrRecepcion)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new DepartamentoService(sessionID, Connection, Transaction);
                    Service.RemoveCentroRecepcion(IdDepartamento,IdCenttrRecepcion);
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
        /// Loads the reception centers linked to a department, and returns an empty table after a
        /// handled failure.
        /// </summary>
        public DataTable LoadCentrosRecepcion(Guid sessionID, int IdDepartamento)
        {
            ValidateSession(sessionID);
            DataTable Data = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new DepartamentoService(sessionID, Connection);
                Data = Service.LoadCentrosRecepcion(IdDepartamento);
            }
            catch (Exception ex) { HandlException(ex); }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return Data;
        }

        /// <summary>
        /// Links a budget category to a department under a transaction of its own.
        /// </summary>
        public void AddCategoriaPresupuestal(Guid sessionID, int IdDepartamento, int IdCategoriaPresupuestal)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new DepartamentoService(sessionID, Connection, Transaction);
                    Service.AddCategoriaPresupuestal(IdDepartamento, IdCategoriaPresupuestal);
                    // Committed only after AddCategoriaPresupuestal finishes without throwing.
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
        /// Removes a budget category link from a department under a transaction.
        /// </summary>
        public void RemoveCategoriaPresupuestal(Guid sessionID, int IdDepartamento, int IdCategoriaPresupuestal)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new DepartamentoService(sessionID, Connection, Transaction);
                    Service.RemoveCategoriaPresupuestal(IdDepartamento, IdCategoriaPresupuestal);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    // Rolled back after HandlException has run.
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
        /// Loads the budget categories linked to a department, and returns an empty table after a
        /// handled failure.
        /// </summary>
        public DataTable LoadCategoriasPresupuestales(Guid sessionID, int IdDepartamento)
        {
            ValidateSession(sessionID);
            DataTable Data = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new DepartamentoService(sessionID, Connection);
                Data = Service.LoadCategoriasPresupuestales(IdDepartamento);
            }
            catch (Exception ex) { HandlException(ex); }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return Data;
        }
    }




}
