/*
 * Manages centrals: lists them per branch, keeps their links to users (access), reception centers
 * and departments, and loads a security context per company. Reads call a CentralService built
 * without a transaction. Each link change opens a connection, begins a transaction on it, makes
 * one service call inside it and commits, and on error the inner catch calls HandlException and
 * then Rollback. An outer catch takes failures in opening the connection or beginning the
 * transaction. The connection is closed in finally, and the inherited Connection, Transaction and
 * Service members are reassigned on each call.
 */
using System;
using System.Data;
using Miratix;
using Miratix.Kernel.Search;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Compras
{
    public class CentralFacade : CatalogFacade<CentralInfo, CentralService>
    {
        public CentralFacade() : base(new CentralService())
        {
        }

        /// <summary>
        /// Returns the centrals of one branch as a DataTable, or null if loading fails and
        /// HandlException returns.
        /// </summary>
        public DataTable LoadList(Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);
            DataTable Data = null;
            try
            {
                Connection = DataServices.OpenConnection();
                // Two-argument constructor, so no transaction takes part in this read.
                CentralService oService = new CentralService(sessionID, Connection);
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
        /// Removes a user's access to a central inside a single transaction, so the removal is
        /// committed as a unit or rolled back.
        /// </summary>
        public void RemoverAcceso(Guid sessionID, int idCentral, int idUsuario)
        {
            ValidateSession(sessionID);
            try
            {
                // Opening happens outside the inner try, so a failure here, or in
                // BeginTransaction, goes to the outer catch, where no rollback is attempted.
                Connection = DataServices.OpenConnection();
                try
                {
                    // Begun on the connection just opened and then handed to the service together
                    // with that connection, so the service call runs under this transaction.
                    Transaction = Connection.BeginTransaction();
                    Service = new CentralService(sessionID, Connection, Transaction);
                    Service.RemoverAcceso(idCentral, idUsuario);
                    // Reached only if RemoverAcceso returned, because an exception skips the
                    // commit and goes to the catch below.
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    // Runs after HandlException and undoes the work started on this transaction.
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
        /// Grants a user access to a central with the same transaction pattern as RemoverAcceso,
        /// and what happens for a pair that is already linked is left to the service.
        /// </summary>
        public void InsertaAcceso(Guid sessionID, int idCentral, int idUsuario)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new CentralService(sessionID, Connection, Transaction);
                    Service.InsertaAcceso(idCentral, idUsuario);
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
        /// Lists the users with access to the given central, or returns null after a handled
        /// failure.
        /// </summary>
        public DataTable LoadCentralAccesos(Guid sessionID, int idCentral)
        {
            ValidateSession(sessionID);
            DataTable Data = null;
            try
            {
                Connection = DataServices.OpenConnection();
                CentralService oService = new CentralService(sessionID, Connection);
                Data = oService.LoadCentralAccesos(idCentral);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(Connection); }
            return Data;
        }

        /// <summary>
        /// Lists the reception centers linked to a central, and reads without a transaction.
        /// </summary>
        public DataTable GetCentrosRecepcion(Guid sessionID, int idCentral)
        {
            ValidateSession(sessionID);
            DataTable Data = null;
            try
            {
                Connection = DataServices.OpenConnection();
                CentralService oService = new CentralService(sessionID, Connection);
                Data = oService.GetCentrosRecepcion(idCentral);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(Connection); }
            return Data;
        }

        /// <summary>
        /// Links a reception center to a central inside its own transaction, committed only if the
        /// service call completes.
        /// </summary>
        public void AddCentroRecepcion(Guid sessionID, int idCentral, int idCentroRecepcion)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new CentralService(sessionID, Connection, Transaction);
                    Service.AddCentroRecepcion(idCentral, idCentroRecepcion);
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
        /// Unlinks a reception center from a central and rolls back after HandlException if the
        /// service call throws.
        /// </summary>
        public void RemoveCentroRecepcion(Guid sessionID, int idCentral, int idCentroRecepcion)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new CentralService(sessionID, Connection, Transaction);
                    Service.RemoveCentroRecepcion(idCentral, idCentroRecepcion);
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
        /// Removes a department from a central inside a transaction.
        /// </summary>
        public void RemoverDepartamento(Guid sessionID, int idCentral, int idDepartamento)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new CentralService(sessionID, Connection, Transaction);
                    Service.RemoverDepartamento(idCentral, idDepartamento);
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
        /// Adds a department to a central; the transaction is begun, used for the one service call,
        /// then committed.
        /// </summary>
        public void InsertaDepartamento(Guid sessionID, int idCentral, int idDepartamento)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new CentralService(sessionID, Connection, Transaction);
                    Service.InsertaDepartamento(idCentral, idDepartamento);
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
        /// Lists the departments linked to a central, or returns null after a handled failure.
        /// </summary>
        public DataTable LoadCentralDepartamentos(Guid sessionID, int idCentral)
        {
            ValidateSession(sessionID);
            DataTable Data = null;
            try
            {
                Connection = DataServices.OpenConnection();
                CentralService oService = new CentralService(sessionID, Connection);
                Data = oService.LoadCentralDepartamentos(idCentral);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(Connection); }
            return Data;
        }

        /// <summary>
        /// Loads a security context table for a company, and takes only the company id, not a
        /// central id, even though it sits on the central facade.
        /// </summary>
        public DataTable LoadSecurityContext(Guid sessionID, int IdEmpresa)
        {
            ValidateSession(sessionID);
            DataTable Data = null;
            try
            {
                Connection = DataServices.OpenConnection();
                CentralService oService = new CentralService(sessionID, Connection);
                Data = oService.LoadSecurityContext(IdEmpresa);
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
