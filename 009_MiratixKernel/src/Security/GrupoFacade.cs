/*
 * Wraps GrupoService calls that read and change group membership and process access, each behind a
 * session check and a connection opened for that call alone. AddUser, RemoveUser and LoadUsers
 * store the new service in the inherited Service, while LoadProcesos and SaveProcesos use a local
 * variable instead. SaveProcesos is the only method that opens a transaction: the save commits as
 * a unit or is rolled back, and then the failure reaches HandlException like any other. Every
 * method closes its connection in finally.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;

using Miratix.Kernel.Tracing;
using Miratix.Data;
namespace Miratix.Kernel.Security
{
    public class GrupoFacade : CatalogFacade<GrupoInfo, GrupoService>
    {
        public GrupoFacade() : base(new GrupoService()) { }
      
        /// <summary>
        /// Adds idUsuario to idGrupo through one service call on a fresh connection; unlike
        /// SaveProcesos, no transaction is opened here.
        /// </summary>
        public void AddUser(Guid sessionID, int idGrupo, int idUsuario)
        {
            //se necesita que este validado el usuario
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                this.Service = new GrupoService(sessionID, Connection);
                this.Service.AddUser(idGrupo, idUsuario);               
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }
        public void RemoveUser(Guid sessionID, int idGrupo, int idUsuario)
        {
            //se necesita que este validado el usuario
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                this.Service = new GrupoService(sessionID, Connection);
                this.Service.RemoveUser(idGrupo, idUsuario);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }
        /// <summary>
        /// Returns null instead of a list when HandlException handles a failure without throwing.
        /// </summary>
        public List<UsuarioItem> LoadUsers(Guid sessionID, int idGrupo)
        {//se necesita que este validado el usuario
            ValidateSession(sessionID);
            List<UsuarioItem> userList = null;
            try
            {
                Connection = DataServices.OpenConnection();
                this.Service = new GrupoService(sessionID, Connection);
                userList = this.Service.LoadUsers(idGrupo);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return userList;
        }
        public List<ProcesoAcceso> LoadProcesos(Guid sessionID, int idGrupo)
        {
            List<ProcesoAcceso> procesos = null;
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                // This local GrupoService shadows the inherited Service property, which this call
                // leaves unchanged.
                GrupoService Service = new GrupoService(sessionID, Connection);
                procesos = Service.LoadProcesos(idGrupo);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return procesos;
        }
        /// <summary>
        /// Saves procesos for idGrupo inside one transaction, so a failure partway through is
        /// rolled back rather than left committed.
        /// </summary>
        public void SaveProcesos(Guid sessionID, int idGrupo, List<ProcesoAcceso> procesos)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    // The transaction is created on the same connection and handed to the service,
                    // so every statement of the save joins it.
                    Transaction = DataServices.BeginTransaction(Connection);
                    GrupoService Service = new GrupoService(sessionID, Connection, Transaction);
                    Service.SaveProcesos(idGrupo, procesos);
                    // Commit comes only after SaveProcesos returns; any exception skips it and
                    // lands in the rollback below.
                    Transaction.Commit();
                }
                catch (Exception e)
                {
                    // Rolls back and rethrows, so the outer catch still sends the error to
                    // HandlException and the finally closes the connection.
                    Transaction.Rollback();
                    throw e;
                }
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }
      
    }
}
