/*
 * Exposes branch operations over a session: listing branches, the users attached to a branch,
 * report parameters and a compact list. Each method validates the session outside its try, opens a
 * connection into the facade's Connection property, replaces the inherited Service with a new
 * session-bound SucursalService on that connection, and closes the connection in finally. No
 * method here begins a transaction, so AddUser and RemoveUser are single service calls on the bare
 * connection. Exceptions go to HandlException; if that returns, the method yields null or nothing.
 */
using System;
using System.Collections.Generic;
using Miratix.Data;
using System.Data;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.Security
{
    public class SucursalFacade : CatalogFacade<SucursalInfo, SucursalService>
    {
        #region Constructors
        public SucursalFacade() : base(new SucursalService()) { }
        #endregion

        #region Public Methods

        /// <summary>
        /// Branches of one company as a DataTable; the three-argument overload also takes a user id
        /// and returns typed items.
        /// </summary>
        public DataTable LoadList(Guid sessionID, Int32 idEmpresa) {

            ValidateSession(sessionID);
            DataTable _list = null;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                // Because this assigns the instance Service rather than a local, the session-bound
                // service stays on the facade until the next method replaces it.
                this.Service = new SucursalService(sessionID, this.Connection);
                _list = this.Service.LoadList(idEmpresa);
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }

            return _list;
        }
        public List<SucursalItem> LoadList(Guid sessionID, Int32 idEmpresa, Int32 idUsuario)
        {
            ValidateSession(sessionID);
            List<SucursalItem> _list = null;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service = new SucursalService(sessionID, this.Connection);
                _list = this.Service.LoadList(idEmpresa, idUsuario);
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }

            return _list;
        }

        /// <summary>
        /// Users attached to one branch, returned as typed items.
        /// </summary>
        public List<UsuarioItem> LoadUsers(Guid sessionID, Int32 idSucursal)
        {
            ValidateSession(sessionID);
            List<UsuarioItem> _users = null;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service = new SucursalService(sessionID, this.Connection);
                _users = this.Service.LoadUsers(idSucursal);
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }

            return _users;
        }
        /// <summary>
        /// Attaches a user to a branch; the argument order is branch then user, with no transaction
        /// at this level.
        /// </summary>
        public void AddUser(Guid sessionID, Int32 idSucursal, Int32 idUsuario)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service = new SucursalService(sessionID, this.Connection);
                this.Service.AddUser(idSucursal, idUsuario);
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }
        }
        /// <summary>
        /// Detaches a user from a branch, with the same argument order and no transaction.
        /// </summary>
        public void RemoveUser(Guid sessionID, Int32 idSucursal, Int32 idUsuario)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service = new SucursalService(sessionID, this.Connection);
                this.Service.RemoveUser(idSucursal, idUsuario);
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }
        }
        /// <summary>
        /// Report parameters looked up by branch id; the overload below takes full company and
        /// branch records instead of an id.
        /// </summary>
        public DataTable GetReportParameters(Guid sessionID, Int32 idSucursal)
        {
            ValidateSession(sessionID);
            DataTable _pars = null;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service = new SucursalService(sessionID, this.Connection);
                _pars = this.Service.GetReportParameters(idSucursal);
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }

            return _pars;
        }
        /// <summary>
        /// Passes the records straight to the service; a default-constructed SucursalInfo already
        /// holds an empty EmpresaInfo and an address, so those nested members are non-null unless
        /// replaced.
        /// </summary>
        public DataTable GetReportParameters(Guid sessionID, EmpresaInfo empresa, SucursalInfo sucursal)
        {
            ValidateSession(sessionID);
            DataTable _pars = null;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service = new SucursalService(sessionID, this.Connection);
                _pars = this.Service.GetReportParameters(empresa, sucursal);
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }

            return _pars;
        }
        /// <summary>
        /// Compact branch list for the session, taking no filter arguments.
        /// </summary>
        public List<SucursalItem> LoadCBO(Guid sessionID)
        {
            ValidateSession(sessionID);
            List<SucursalItem> _list = null;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service = new SucursalService(sessionID, this.Connection);
                _list = this.Service.LoadCBO();
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }

            return _list;
        }
        #endregion

    }
}
