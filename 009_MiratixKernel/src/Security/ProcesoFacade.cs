/*
 * Exposes process operations over a session: reading process types, the users and groups tied to a
 * process, and linking or unlinking users and groups. Each method checks the session first, opens
 * a fresh connection into the facade's Connection property, builds a ProcesoService on it and
 * closes the connection in a finally block. Writes run inside a transaction stored in the
 * Transaction property; it is committed after the service call, or rolled back on any exception,
 * which is rethrown to the outer handler. Exceptions from the body go to HandlException; on read
 * paths, if that returns, the method returns null.
 */
using System;
using System.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Kernel.Security
{
    public class ProcesoFacade : CatalogFacade<ProcesoInfo, ProcesoService>
    {
        #region Constructors

        /// <summary>
        /// The base receives a service built without a session or connection; every method here
        /// uses its own session-bound local service instead.
        /// </summary>
        public ProcesoFacade() : base(new ProcesoService()) { }

        #endregion
        #region Public Methods

        /// <summary>
        /// Reads the process type table; no transaction is begun here, so the service receives
        /// whatever Transaction the facade currently holds.
        /// </summary>
        public DataTable LoadTiposProcesoList(Guid sessionID)
        {
            DataTable _tipos = null;

            // Runs before the try, so a failed session check propagates directly instead of going
            // through HandlException.
            ValidateSession(sessionID);

            try {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                var _service = new ProcesoService(sessionID, this.Connection, this.Transaction);
                _tipos = _service.LoadTiposProcesoList();
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }

            return _tipos;
        }

        /// <summary>
        /// Users linked to a process for one company; this is a read, so the service is built
        /// without a transaction.
        /// </summary>
        public DataTable LoadUsuarios(Guid sessionID, Int32 idProceso, Int32 idEmpresa)
        {
            DataTable _usuarios = null;

            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                var _service = new ProcesoService(sessionID, this.Connection);
                _usuarios = _service.LoadUsuarios(idProceso, idEmpresa);
            }
            catch(Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }

            return _usuarios;
        }
        /// <summary>
        /// Links one user to a process for one branch, in its own transaction.
        /// </summary>
        public void AddUser(Guid sessionID, Int32 idProceso, Int32 idUsuario, Int32 idSucursal)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();
                try
                {
                    this.Transaction = Miratix.Data.DataServices.BeginTransaction(this.Connection);

                    var _service = new ProcesoService(sessionID, this.Connection, this.Transaction);
                    _service.AddUser(idProceso, idUsuario, idSucursal);

                    // Commit comes only after the service call succeeds; the inner catch rolls
                    // back and rethrows, so the outer catch still reports the error and finally
                    // still closes the connection.
                    this.Transaction.Commit();
                }
                catch (Exception ex) { this.Transaction.Rollback(); throw ex; }
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }
        }
        /// <summary>
        /// Batch form: every row is linked inside one transaction, so a failure on any row undoes
        /// the rows already added.
        /// </summary>
        public void AddUser(Guid sessionID, Int32 idProceso, DataTable usuarios)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();
                try
                {
                    this.Transaction = Miratix.Data.DataServices.BeginTransaction(this.Connection);

                    var _service = new ProcesoService(sessionID, this.Connection, this.Transaction);

                    // Each row must have IdUsuario and IdSucursal columns convertible to Int32; a
                    // DBNull value makes Convert.ToInt32 throw, which triggers the rollback. For
                    // example, rows (5, 1) and (7, 2) become AddUser(idProceso, 5, 1) then
                    // AddUser(idProceso, 7, 2); an empty table commits with no changes.
                    foreach (DataRow _dr in usuarios.Rows)
                    {
                        var _idUsuario = Convert.ToInt32(_dr["IdUsuario"]);
                        var _idSucursal = Convert.ToInt32(_dr["IdSucursal"]);

                        _service.AddUser(idProceso, _idUsuario, _idSucursal);
                    }
                    this.Transaction.Commit();
                }
                catch (Exception ex) { this.Transaction.Rollback(); throw ex; }
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }
        }
        /// <summary>
        /// Unlinks one user from a process for one branch, in its own transaction.
        /// </summary>
        public void RemoveUser(Guid sessionID, Int32 idProceso, Int32 idUsuario, Int32 idSucursal)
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
        /// Groups linked to a process; a read, with no transaction.
        /// </summary>
        public DataTable LoadGroups(Guid sessionID, Int32 idProceso)
        {
            DataTable _groups = null;

            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                var _service = new ProcesoService(sessionID, this.Connection);
                _groups = _service.LoadGroups(idProceso);
            }
            catch (Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }

            return _groups;
        }
        /// <summary>
        /// Note the parameter order: the group id comes first, then the process id, the reverse of
        /// AddUser.
        /// </summary>
        public void AddGroup(Guid sessionID, Int32 idGrupo, Int32 idProceso)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();
                try
                {
                    this.Transaction = Miratix.Data.DataServices.BeginTransaction(this.Connection);

                    var _service = new ProcesoService(sessionID, this.Connection, this.Transaction);
                    _service.AddGroup(idGrupo, idProceso);

                    this.Transaction.Commit();
                }
                catch (Exception ex) { this.Transaction.Rollback(); throw ex; }
            }
            catch(Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }
        }
        /// <summary>
        /// Links every group in the table to one process in a single transaction; any failing row
        /// rolls all of them back.
        /// </summary>
        public void AddGroups(Guid sessionID, Int32 idProceso, DataTable grupos)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();
                try
                {
                    this.Transaction = Miratix.Data.DataServices.BeginTransaction(this.Connection);

                    var _service = new ProcesoService(sessionID, this.Connection, this.Transaction);

                    // Only the IdGrupo column is read; for rows 3 and 8 this calls AddGroup(3,
                    // idProceso) then AddGroup(8, idProceso), and an empty table commits nothing.
                    foreach(DataRow _dr in grupos.Rows)
                    {
                        var _idGrupo = Convert.ToInt32(_dr["IdGrupo"]);

                        _service.AddGroup(_idGrupo, idProceso);
                    }

                    this.Transaction.Commit();
                }
                catch (Exception ex) { this.Transaction.Rollback(); throw ex; }
            }
            catch(Exception ex) { this.HandlException(ex); }
            finally { DataServices.CloseConnection(this.Connection); }
        }
        /// <summary>
        /// Unlinks one group from a process in its own transaction; the argument order matches
        /// AddGroup.
        /// </summary>
        public void RemoveGroup(Guid sessionID, Int32 idGrupo, Int32 idProceso)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();
                try
                {
                    this.Transaction = Miratix.Data.DataServices.BeginTransaction(this.Connection);

                    var _service = new ProcesoService(sessionID, this.Connection, this.Transaction);
                    _service.RemoveGroup(idGrupo, idProceso);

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
