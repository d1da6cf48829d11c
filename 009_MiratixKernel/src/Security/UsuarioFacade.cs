/*
 * Handles user sessions, passwords, group and branch membership, and each user's per-branch
 * process access. Except for LogIn and FindSession, each method validates the session outside its
 * try, opens a connection into the facade's Connection property, calls a service and closes the
 * connection in finally. Only the two password changes, AddBranches, AddProcessAccess,
 * RemoveProcessAccess and SaveProcesos begin a transaction, committing on success and rolling back
 * then rethrowing on error. Process access writes go through ProcesoService, not UsuarioService.
 * Exceptions reach HandlException; if it returns, readers give null.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Kernel.Security
{
    public class UsuarioFacade : CatalogFacade<UsuarioInfo, UsuarioService>
    {
        #region Constructors
        /// <summary>
        /// The base gets a service bound to the empty session id; the methods replace it or bypass
        /// it with session-bound ones.
        /// </summary>
        public UsuarioFacade() : base(new UsuarioService(Guid.Empty)) { }
        #endregion
        #region Public Methods

        /// <summary>
        /// No session check, since none exists yet; the service is built with Guid.Empty and
        /// whatever Transaction the facade holds. Its result is returned as is, or null if
        /// HandlException returns.
        /// </summary>
        public SessionInfo LogIn(String userName, String password, String workStation, Int32 timezoneOffset)
        {
            SessionInfo _sessionInfo = null;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();
                this.Service = new UsuarioService(Guid.Empty, this.Connection, this.Transaction);
                _sessionInfo = this.Service.LogIn(userName, password, workStation, timezoneOffset);
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }

            return _sessionInfo;
        }

        /// <summary>
        /// Validates the session it is about to end, then asks the service to log it out.
        /// </summary>
        public void LogOut(Guid sessionID)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();
                this.Service = new UsuarioService(sessionID, this.Connection);
                this.Service.LogOut(sessionID);
            }
            catch (Exception ex){ this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }
        }

        /// <summary>
        /// Sets a new password without the previous one, inside a transaction; the four-argument
        /// overload also passes the previous password to the service.
        /// </summary>
        public void ChangePassword(Guid sessionID, Int32 idUsuario, String newPassword)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();
                try
                {
                    this.Transaction = Miratix.Data.DataServices.BeginTransaction(this.Connection);

                    var _service = new UsuarioService(sessionID, this.Connection, this.Transaction);
                    _service.ChangePassword(idUsuario, newPassword);

                    // Commit comes only after the service call returns; on error the inner catch
                    // rolls back and rethrows, so the outer catch reports it and finally still
                    // closes the connection.
                    this.Transaction.Commit();
                }
                catch (Exception ex) { this.Transaction.Rollback(); throw ex; }
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }
        }

        /// <summary>
        /// Same transactional flow as the overload above, also handing the previous password to the
        /// service.
        /// </summary>
        public void ChangePassword(Guid sessionID, Int32 idUsuario, String previousPassword, String newPassword)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();
                try
                {
                    this.Transaction = Miratix.Data.DataServices.BeginTransaction(this.Connection);

                    var _service = new UsuarioService(sessionID, this.Connection, this.Transaction);
                    _service.ChangePassword(idUsuario, previousPassword, newPassword);

                    this.Transaction.Commit();
                }
                catch (Exception ex) { this.Transaction.Rollback(); throw ex; }
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }
        }
        /// <summary>
        /// Reads Server.Sessions directly, with no session validation, connection or exception
        /// handling, so whatever the indexer does for an unknown id reaches the caller.
        /// </summary>
        public SessionInfo FindSession(Guid sessionID)
        {
            return Server.Sessions[sessionID];
        }
        /// <summary>
        /// Adds a user to a group on the bare connection, with no transaction.
        /// </summary>
        public void AddGroup(Guid sessionID, Int32 idUsuario, Int32 idGrupo)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service = new UsuarioService(sessionID, this.Connection);
                this.Service.AddGroup(idUsuario, idGrupo);
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }
        }
        /// <summary>
        /// Removes a user from a group, with the same argument order as AddGroup.
        /// </summary>
        public void RemoveGroup(Guid sessionID, Int32 idUsuario, Int32 idGrupo)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service = new UsuarioService(sessionID, this.Connection);
                this.Service.RemoveGroup(idUsuario, idGrupo);
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }
        }
        /// <summary>
        /// Branches a user has access to, as typed items.
        /// </summary>
        public List<SucursalItem> LoadBranchAccess(Guid sessionID, Int32 idUsuario)
        {
            ValidateSession(sessionID);
            List<SucursalItem> _list = null;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service = new UsuarioService(sessionID, this.Connection);
                _list = this.Service.LoadBranchAccess(idUsuario);
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }

            return _list;
        }
        /// <summary>
        /// Single-branch grant on the bare connection; note that the branch id comes before the
        /// user id.
        /// </summary>
        public void AddBranch(Guid sessionID, Int32 idSucursal, Int32 idUsuario)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service = new UsuarioService(sessionID, this.Connection);
                this.Service.AddBranch(idSucursal, idUsuario);
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }
        }
        /// <summary>
        /// Grants several branches in one transaction, using only each item's ID. For items with
        /// IDs 2 and 4 it calls AddBranch(2, idUsuario) then AddBranch(4, idUsuario), and a failure
        /// on either undoes both. A null list throws inside the inner try and is rolled back like
        /// any other error; an empty list commits nothing.
        /// </summary>
        public void AddBranches(Guid sessionID, Int32 idUsuario, List<SucursalItem> sucursales)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();
                try
                {
                    this.Transaction = DataServices.BeginTransaction(this.Connection);

                    var Svc = new UsuarioService(sessionID, this.Connection, this.Transaction);

                    // ForEach runs the delegate once per item in list order, and every call shares
                    // the transaction held by Svc.
                    sucursales.ForEach(delegate(SucursalItem s)
                    {
                        Svc.AddBranch(s.ID, idUsuario);
                    });

                    this.Transaction.Commit();
                }
                catch (Exception ex) { this.Transaction.Rollback(); throw ex; }
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }
        }
        /// <summary>
        /// Revokes one branch, with the same argument order as AddBranch and no transaction.
        /// </summary>
        public void RemoveBranch(Guid sessionID, Int32 idSucursal, Int32 idUsuario)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service = new UsuarioService(sessionID, this.Connection);
                this.Service.RemoveBranch(idSucursal, idUsuario);
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }
        }
        /// <summary>
        /// Hands the whole access table to the service in one call; this facade begins no
        /// transaction for it.
        /// </summary>
        public void SaveBranchAccess(Guid sessionID, Int32 idUsuario, DataTable accesos)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service = new UsuarioService(sessionID, this.Connection);
                this.Service.SaveBranchAccess(idUsuario, accesos);
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }
        }
        /// <summary>
        /// Process access list for a user at one branch; LoadAccesos below has the same signature
        /// but calls a different service method.
        /// </summary>
        public List<ProcesoAcceso> LoadProcesos(Guid sessionID, Int32 idUsuario, Int32 idSucursal)
        {
            List<ProcesoAcceso> _procesos = null;

            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                var _service = new UsuarioService(sessionID, this.Connection);
                _procesos = _service.LoadProcesos(idUsuario, idSucursal);
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }

            return _procesos;
        }
        /// <summary>
        /// Grants a user at one branch every process in the table by calling
        /// ProcesoService.AddUser, the same call ProcesoFacade.AddUser uses, all in one
        /// transaction.
        /// </summary>
        public void AddProcessAccess(Guid sessionID, Int32 idUsuario, Int32 idSucursal, DataTable procesos)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();
                try
                {
                    this.Transaction = Miratix.Data.DataServices.BeginTransaction(this.Connection);

                    var _service = new ProcesoService(sessionID, this.Connection, this.Transaction);

                    // Each row needs an IdProceso column; rows 10 and 12 become AddUser(10,
                    // idUsuario, idSucursal) and AddUser(12, idUsuario, idSucursal), and any
                    // failing row rolls all of them back.
                    foreach(DataRow _dr in procesos.Rows)
                    {
                        var _idProceso = Convert.ToInt32(_dr["IdProceso"]);

                        _service.AddUser(_idProceso, idUsuario, idSucursal);
                    }

                    this.Transaction.Commit();
                }
                catch (Exception ex) { this.Transaction.Rollback(); throw ex; }
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }
        }
        /// <summary>
        /// Mirror of ProcesoFacade.RemoveUser with the arguments reordered: the process id, passed
        /// last here, goes first to the service.
        /// </summary>
        public void RemoveProcessAccess(Guid sessionID, Int32 idUsuario, Int32 idSucursal, Int32 idProceso)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();
                try
                {
                    this.Transaction = Miratix.Data.DataServices.BeginTransaction(this.Connection);

                    var _service = new ProcesoService(sessionID, this.Connection, this.Transaction);
                    _service.RemoveUser(idProceso, idUsuario, idSucursal);

                    this.Transaction.Commit();
                }
                catch (Exception ex) { this.Transaction.Rollback(); throw ex; }
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }
        }
        /// <summary>
        /// Same shape as LoadProcesos, but served by the service's LoadAccesos.
        /// </summary>
        public List<ProcesoAcceso> LoadAccesos(Guid sessionID, int idUsuario, int idSucursal)
        {
            List<ProcesoAcceso> _procesos = null;

            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                var _service = new UsuarioService(sessionID, this.Connection);
                _procesos = _service.LoadAccesos(idUsuario, idSucursal);
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }

            return _procesos;
        }
        /// <summary>
        /// Saves the whole list of process access entries for one user and branch in a single
        /// transaction; each entry carries the State string set by ProcesoAcceso's methods.
        /// </summary>
        public void SaveProcesos(Guid sessionID, Int32 idUsuario, Int32 idSucursal, List<ProcesoAcceso> procesos)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();
                try
                {
                    this.Transaction = Miratix.Data.DataServices.BeginTransaction(this.Connection);

                    var _service = new UsuarioService(sessionID, this.Connection, this.Transaction);
                    _service.SaveProcesos(idUsuario, idSucursal, procesos);

                    this.Transaction.Commit();
                }
                catch (Exception ex) { this.Transaction.Rollback(); throw ex; }
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }
        }

        #endregion
    }
}
