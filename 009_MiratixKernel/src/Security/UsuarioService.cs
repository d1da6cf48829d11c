/*
 * Manages users in dbo.Usuarios on top of the generic catalog service, and also handles login,
 * logout, passwords and each user's group, branch, process and policy assignments. LogIn checks
 * credentials through fxUsuarioLogin with the password encrypted under CryptManager's default key,
 * then registers a new SessionInfo in Server.Sessions by its Guid. Every procedure and function
 * call reuses the Connection and Transaction given to the constructor. Update and ChangePassword
 * store passwords encrypted, and LoadInfo decrypts them but needs ItemInfo already filled by a
 * base load. The save methods choose insert or delete from State markers or DataRow states.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.General;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Miratix.Kernel.Security
{
    /// <summary>
    /// The base constructor receives schema dbo and table Usuarios; Connection, Transaction,
    /// Session, SessionID, ItemInfo and SPUpdate used below all come from that base.
    /// </summary>
    public class UsuarioService : CatalogService<UsuarioInfo>
    {
        /// <summary>
        /// Inicia una sesión en la aplicación y regregsa información de la sesión.
        /// </summary>
        public SessionInfo LogIn(string userName, string password, string workStation, int timezoneOffset)
        {
            // Stays null when fxUsuarioLogin reports no match, so a wrong user name or password
            // gives a null result rather than an exception.
            SessionInfo sessionInfo = null;
			// Encryption with a fixed key in ECB mode is deterministic, so the same password
			// always yields the same base64 text, which the database can compare with the value
			// written by Update or ChangePassword.
			string passwordEncrypted = CryptManager.Encrypt(password);
            FunctionSQL fnUsuarioLogin = new FunctionSQL("dbo", "fxUsuarioLogin", Connection, Transaction);
            fnUsuarioLogin.Parameters.Add("@UserName", DbType.String).Value = userName;
            fnUsuarioLogin.Parameters.Add("@Password", DbType.String).Value = passwordEncrypted;
            // The scalar is unboxed straight to bool; a null result would throw here, before the
            // try block, so that error is not wrapped in a BusinessException.
            bool userFound = (bool)fnUsuarioLogin.GetScalar();
            if (userFound)
            {
                //Elimina cualquier sesión que esté expirada
                if (Server.SessionTimeout > 0)
                {
                    // Expired entries are purged only when a timeout is configured; with a timeout
                    // of 0 this method never purges, and the duplicate check below treats any
                    // stored entry as active.
                    Server.Sessions.RemoveExpiredSessions();
                }
                // Every exception inside, including the duplicate-session BusinessException, is
                // caught below and rethrown as a generic BusinessException with the original as
                // InnerException.
                try
                {
                    // The match ignores case and surrounding spaces, so " System " also takes this
                    // branch and shares one session instead of getting a new one per login.
                    if (userName.ToLower().Trim() == "system")
                    {
                        //El usuario Default no puede iniciar sesión más de una vez.
                        SessionID = Guid.Empty;
                        // When a system session exists it is returned unchanged and this service's
                        // SessionID stays Guid.Empty from the line above; neither ValidateLogin
                        // nor the duplicate check applies to this user.
                        sessionInfo = Server.Sessions.GetSystemSession();
                        if (sessionInfo == null)
                        {
                            // The new SessionInfo gets a fresh Guid and expires
                            // Server.SessionTimeout minutes after UtcNow; a timeout of 30 gives an
                            // expiration half an hour after login.
                            sessionInfo = CreateSession(workStation, timezoneOffset);
                            // The system user is loaded through this instance itself, whose
                            // SessionID was just set to Guid.Empty.
                            sessionInfo.User = GetDetail(userName);
                            Server.Sessions.Add(sessionInfo.SessionID, sessionInfo);
                            SessionID = sessionInfo.SessionID;
                        }
                    }
                    else
                    {
                        // The single-session rule is enforced only when the server disallows
                        // multiple sessions; otherwise every login adds another entry.
                        if (!Server.AllowMultipleSessions)
                        {
                            // Sessions are looked up by the trimmed name, while fxUsuarioLogin
                            // received the untrimmed one.
                            List<SessionItem> Sesiones = Server.Sessions.GetUserSessions(userName.Trim());
                            // With timeout 0 a new SessionInfo expires at the instant it is
                            // created, so the expiration filter below would never count it as
                            // active; this check blocks on any existing entry instead.
                            if (Server.SessionTimeout == 0 && Sesiones.Count > 0)
                            {
                                throw new BusinessException("El usuario " + userName + " ya tiene una sesión activa.");
                            }
                            // Only entries whose ExpirationDate is still ahead of UtcNow count: an
                            // entry expiring at 10:30 blocks a login at 10:20 but not one at
                            // 10:31.
                            List<SessionItem> SesionesActivas = Sesiones.FindAll(s => s.ExpirationDate > DateTimeOffset.UtcNow);
                            if (SesionesActivas.Count > 0)
                            {
                                throw new BusinessException("El usuario " + userName + " ya tiene una sesión activa.");
                            }
                        }
                        sessionInfo = CreateSession(workStation, timezoneOffset);
                        // A second service bound to the system session's ID, but sharing this
                        // Connection and Transaction, loads the user's full detail through
                        // GetDetail and LoadInfo.
                        UsuarioService srvUsuario = new UsuarioService(Server.SystemSession.SessionID, Connection, Transaction);
                        sessionInfo.User = srvUsuario.GetDetail(userName);
                        //La aplicación puede ejecutar acciones antes de iniciar sesión
                        if (Server.ValidateLogin != null)
                        {
                            // The callback runs before the session is added; if it throws, nothing
                            // is registered and the error surfaces wrapped by the catch below.
                            Server.ValidateLogin.Invoke(workStation,sessionInfo.User);
                        }
                        // Registration comes last, after detail loading and validation have
                        // succeeded, and this service then adopts the new Guid as its SessionID.
                        Server.Sessions.Add(sessionInfo.SessionID, sessionInfo);
                        SessionID = sessionInfo.SessionID;
                    }
                    //Regresar el usuario sin la contraseña
                    sessionInfo.User.Password = String.Empty;
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Error al cargar información del usuario que inició sesión.", ex);
                }
            }
            // Null when the credentials did not match; otherwise the session with User.Password
            // blanked, including a reused system session.
            return sessionInfo;
        }

        /// <summary>
        /// Crea una nueva sesión para la estación de trabajo y huso horario indicados.
        /// </summary>
        private SessionInfo CreateSession(string workStation, int timezoneOffset)
        {
            // The internal constructor already sets the Guid and the login, business and
            // expiration dates; only the workstation and client offset are overridden here.
            SessionInfo sessionInfo = new SessionInfo();
            // A null workstation becomes an empty string, the same as the constructor's default.
            sessionInfo.WorkStation = workStation ?? "";
            sessionInfo.TimezoneOffset = timezoneOffset;
            return sessionInfo;
        }

        /// <summary>
        /// Termina la sesión que recibe como parámetro
        /// </summary>
        public void LogOut(Guid sessionID)
        {
            try
            {
                Server.Sessions.Remove(sessionID);
            }
            catch (Exception)
            {
                // Unlike the other methods, the original exception is not attached; only the
                // session Guid goes into the message.
                throw new BusinessException("Error al cerrar la sesión: " + sessionID);
            }
        }

        /// <summary>
        /// Establece un nuevo password para el usuario indicado.
        /// </summary>
        public void ChangePassword(int idUsuario, string newPassword)
        {
            try
            {
                // Same default-key encryption as LogIn, so the stored value matches what LogIn
                // computes on the next login.
                string passwordEncrypted = CryptManager.Encrypt(newPassword);
                StoredProcedure spUsuarioSetPassword = new StoredProcedure("dbo", "UsuarioSetPassword", Connection, Transaction);
                spUsuarioSetPassword.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                spUsuarioSetPassword.Parameters.Add("@NewPassword", DbType.String).Value = passwordEncrypted;
                // The audit user comes from the current session, so the service must be bound to a
                // session whose User is loaded.
                spUsuarioSetPassword.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                spUsuarioSetPassword.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cambiar la contraseña del usuario.", ex);
            }
        }
        
        /// <summary>
        /// Establece un nuevo password para el usuario indicado pero validando antes el password anterior
        /// </summary>
        public void ChangePassword(int idUsuario, string previousPassword, string newPassword)
        {
            try
            {
                UsuarioInfo usuario = new UsuarioInfo();
                // GetDetail runs LoadInfo, which decrypts the stored password, so usuario.Password
                // holds plain text and is compared directly with previousPassword; checkStatus is
                // false.
                GetDetail(idUsuario, usuario, false);
                if (usuario.Password == previousPassword)
                {
                    ChangePassword(idUsuario, newPassword);
                }
                else throw new BusinessException("El password anterior es incorrecto.");
            }
            catch (Exception ex)
            {
                // The incorrect-password BusinessException thrown above is also caught here, so
                // callers get this generic message with the specific one as InnerException.
                throw new BusinessException("Error al cambiar la contraseña del usuario.", ex);
            }
        }

        /// <summary>
        /// Regresa información básica de todos los grupos de usuarios a los que pertenece el usuario
        /// </summary>
        public List<GrupoItem> LoadGroups(int idUsuario)
        {
            try
            {
                // The table function returns one row per group of the user, and ToList maps the
                // rows to GrupoItem.
                FunctionSQL fnUsuarioGrupos = new FunctionSQL("dbo", "fxUsuarioGrupos", Connection, Transaction);
                fnUsuarioGrupos.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                DataTable gruposUsuarios = fnUsuarioGrupos.GetTable();
                return gruposUsuarios.ToList<GrupoItem>();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de Grupos a las que pertenece el usuario.", ex);
            }
        }

        /// <summary>
        /// Agrega al usuario a la lista de usuarios del Grupo indicado
        /// </summary>
        public void AddGroup(int idUsuario, int idGrupo)
        {
            try
            {
                StoredProcedure spUsuarioGrupoINS = new StoredProcedure("dbo", "UsuarioGrupoINS", Connection, Transaction);
                spUsuarioGrupoINS.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                spUsuarioGrupoINS.Parameters.Add("@IdGrupo", DbType.Int32).Value = idGrupo;
                spUsuarioGrupoINS.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al agregar el grupo.", ex);
            }
        }

        /// <summary>
        /// Elimina al usuario de la lista de usuarios del Grupo indicado
        /// </summary>
        public void RemoveGroup(int idUsuario, int idGrupo)
        {
            try
            {
                StoredProcedure spUsuarioGrupoDEL = new StoredProcedure("dbo", "UsuarioGrupoDEL", Connection, Transaction);
                spUsuarioGrupoDEL.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                spUsuarioGrupoDEL.Parameters.Add("@IdGrupo", DbType.Int32).Value = idGrupo;
                spUsuarioGrupoDEL.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el grupo.", ex);
            }
        }

        /// <summary>
        /// Regresa información básica de todas las sucursales a los que tiene acceso el usuario
        /// </summary>
        public List<SucursalItem> LoadBranchAccess(int idUsuario)
        {
            List<SucursalItem> accesos = null;
            try
            {
                FunctionSQL fnUsuarioSucursales = new FunctionSQL("dbo", "fxUsuarioSucursales", Connection, Transaction);
                fnUsuarioSucursales.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                // Rows come back ordered by Nombre, and the table is named Sucursales before being
                // mapped to SucursalItem.
                fnUsuarioSucursales.SortExpression = "Nombre";
                DataTable sucursalesUsuarios = fnUsuarioSucursales.GetTable("Sucursales");
                accesos = sucursalesUsuarios.ToList<SucursalItem>();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de accesos a sucursales.", ex);
            }
            return accesos;
        }

        /// <summary>
        /// Agrega al usuario a la lista de usuarios que tienen acceso a la sucursal indicada
        /// </summary>
        public void AddBranch(int idSucursal, int idUsuario)
        {
            try
            {
                // This method and RemoveBranch take the branch first and the user second, the
                // reverse of AddGroup and RemoveGroup; the parameters themselves are bound by
                // name.
                StoredProcedure spSucursalUsuarioINS = new StoredProcedure("dbo", "SucursalUsuarioINS", Connection, Transaction);
                spSucursalUsuarioINS.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                spSucursalUsuarioINS.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                spSucursalUsuarioINS.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al agregar la sucursal al usuario.", ex);
            }
        }

        /// <summary>
        /// Elimina al usuario de la lista de usuarios que tienen acceso a la sucursal indicada
        /// </summary>
        public void RemoveBranch(int idSucursal, int idUsuario)
        {
            try
            {
                StoredProcedure spSucursalUsuarioDEL = new StoredProcedure("dbo", "SucursalUsuarioDEL", Connection, Transaction);
                spSucursalUsuarioDEL.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                spSucursalUsuarioDEL.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                spSucursalUsuarioDEL.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar eliminar la sucursal del usuario.", ex);
            }
        }

        /// <summary>
        /// Actualiza en la base de datos los accesos a sucursales enviados en el parametro.
        /// </summary>	
        public void SaveBranchAccess(int idUsuario, DataTable accesos)
        {
            try
            {
                // A view filtered on Deleted reads the rows' original values, so IdSucursal can
                // still be read from rows already marked deleted.
                DataView accesosEliminados = new DataView(accesos, String.Empty, String.Empty,
                                             DataViewRowState.Deleted);
                foreach (DataRowView dataRowView in accesosEliminados)
                {
                    // Each row gets its own command, disposed by the using block before the next
                    // iteration.
                    DbCommand cmdDetail = new DbCommand("dbo.SucursalUsuarioDEL", Connection, Transaction);
                    using (cmdDetail)
                    {
                        cmdDetail.CommandType = CommandType.StoredProcedure;
                        cmdDetail.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                        cmdDetail.Parameters.Add("@IdSucursal", DbType.Int32).Value = dataRowView["IdSucursal"];
                        cmdDetail.ExecuteNonQuery();
                    }
                }
                // Deletes run before inserts, so a branch removed and re-added as a new row in the
                // same table ends up present. Only Added and Deleted rows are sent, Modified rows
                // are ignored, and row states are not accepted here, so repeating the call repeats
                // the same statements.
                DataView accesosCreados = new DataView(accesos, String.Empty, String.Empty,
                                             DataViewRowState.Added);
                foreach (DataRowView dataRowView in accesosCreados)
                {
                    DbCommand cmdDetail = new DbCommand("dbo.SucursalUsuarioINS", Connection, Transaction);
                    using (cmdDetail)
                    {
                        cmdDetail.CommandType = CommandType.StoredProcedure;
                        cmdDetail.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                        cmdDetail.Parameters.Add("@IdSucursal", DbType.Int32).Value = dataRowView["IdSucursal"];
                        cmdDetail.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar los accesos a sucursales.", ex);
            }
        }

        /// <summary>
        /// Regresa objetos de tipo ProcesoAcceso donde la propiedad Selected dependerá de si el usuario
        /// tienen acceso o no al proceso de la sucursal indicada.
        /// </summary>
        public List<ProcesoAcceso> LoadProcesos(int idUsuario, int idSucursal)
        {
            List<ProcesoAcceso> Procesos = null;
            try
            {
                FunctionSQL fxUsuariosProcesos = new FunctionSQL("dbo","fxUsuarioProcesos", Connection, Transaction);
                fxUsuariosProcesos.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                fxUsuariosProcesos.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                // Processes are sorted by Orden, then by Nombre.
                fxUsuariosProcesos.SortExpression = "Orden, Nombre";
                DataTable accesos = fxUsuariosProcesos.GetTable();
                // Policies are loaded once and attached to each process by IdProceso: with
                // processes 1 and 2 and policies for 1, 1 and 3, process 1 gets two, process 2
                // gets an empty list, and the policy for 3 is attached nowhere.
                Procesos = accesos.ToList<ProcesoAcceso>();
                //Carga políticas
                List<PolicyAccess> Politicas = LoadPoliticas(idUsuario, idSucursal);
                //Relaciona las políticas a cada proceso
                Procesos.ForEach(proc => proc.Politicas = Politicas.FindAll(pol => pol.IdProceso == proc.ID));
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los accesos del usuario.", ex);
            }
            return Procesos;
        }

        /// <summary>
        /// Regresa una estructura tipo árbol con objetos de tipo ProcesoAcceso donde la propiedad Selected 
        /// dependerá de si el usuario tienen acceso o no al proceso de la sucursal indicada.
        /// </summary>
        public List<ProcesoAcceso> LoadAccesos(int idUsuario, int idSucursal)
        {
            List<ProcesoAcceso> procesos = null;
            try
            {
                //Carga procesos
                FunctionSQL fxProcesosAccesos = new FunctionSQL("dbo","fxProcesosAccesos", Connection, Transaction);
                fxProcesosAccesos.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                fxProcesosAccesos.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                DataTable Accesos = fxProcesosAccesos.GetTable();
                // Built like LoadProcesos, but from fxProcesosAccesos and fxPoliticasAccesos and
                // with no SortExpression, so row order is whatever the functions return; policies
                // are attached by IdProceso in the same way.
                procesos = Accesos.ToList<ProcesoAcceso>();
                //Carga políticas
                FunctionSQL fxPoliticasAccesos = new FunctionSQL("dbo", "fxPoliticasAccesos", Connection, Transaction);
                fxPoliticasAccesos.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                fxPoliticasAccesos.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                DataTable dtPoliticas = fxPoliticasAccesos.GetTable();
                List<PolicyAccess> Politicas = dtPoliticas.ToList<PolicyAccess>();
                //Relaciona las políticas a cada proceso
                procesos.ForEach(proc => proc.Politicas = Politicas.FindAll(pol => pol.IdProceso == proc.ID));
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los accesos del usuario.",ex);
            }
            return procesos;         
        }

        /// <summary>
        /// Guarda los cambios realizados a los accesos de la lista dentro de una transacción.
        /// </summary>
        public void SaveProcesos(int idUsuario, int idSucursal, List<ProcesoAcceso> procesos)
        {
            try
            {
                // No transaction is started here: each add or remove uses the service's Connection
                // and Transaction, and an exception stops the loop, leaving earlier changes to
                // whatever the caller's transaction does.
                procesos.ForEach(proc =>
                {
                    //Guarda los cambios realizados al proceso
                    if (proc.State == "MODIFIED")
                    {
                        // Only processes marked MODIFIED are written: Selected inserts the access
                        // and unselected deletes it.
                        if (proc.Selected)
                            AddProceso(idUsuario, idSucursal, proc.ID);
                        else
                            RemoveProceso(idUsuario, idSucursal, proc.ID);
                    }
                    //Guarda los cambios realizados a cada política del proceso
                    proc.Politicas.FindAll(pol => pol.State == "MODIFIED").ForEach(pol =>
                    {
                        // Policies are checked even when their process is unchanged; Politicas
                        // must not be null, which FindAll in both load methods guarantees even
                        // when nothing matches.
                        if (pol.Selected)
                            AddPolitica(idUsuario, idSucursal, pol.ID);
                        else
                            RemovePolitica(idUsuario, idSucursal, pol.ID);
                    });
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar los accesos del usuario.", ex);
            }

        }

        /// <summary>
        /// Agrega el proceso de la lista de acceso al usuario para la sucursal indicada.
        /// </summary>        
        private void AddProceso(int idUsuario, int idSucursal, int idProceso)
        {
            try
            {
                StoredProcedure spUsuarioProcesoINS = new StoredProcedure("dbo", "UsuarioProcesoINS", Connection, Transaction);
                spUsuarioProcesoINS.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                spUsuarioProcesoINS.Parameters.Add("@IdProceso", DbType.Int32).Value = idProceso;
                spUsuarioProcesoINS.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                // An insert records the current session's workstation and user, while
                // RemoveProceso passes no such audit values.
                spUsuarioProcesoINS.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
                spUsuarioProcesoINS.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;                
                spUsuarioProcesoINS.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al agregar el proceso al usuario.", ex);
            }
        }


        /// <summary>
        /// Elimina el proceso de la lista de accesos al usuario para la sucursal indicada.
        /// </summary>
        private void RemoveProceso(int idUsuario, int idSucursal, int idProceso)
        {
            try
            {
                StoredProcedure spUsuarioProcesoDEL = new StoredProcedure("dbo", "UsuarioProcesoDEL", Connection, Transaction);
                spUsuarioProcesoDEL.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                spUsuarioProcesoDEL.Parameters.Add("@IdProceso", DbType.Int32).Value = idProceso;
                spUsuarioProcesoDEL.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;               
                spUsuarioProcesoDEL.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al remover el proceso del usuario", ex);
            }
        }

        /// <summary>
        /// Carga en una colección de tipo Política todas las políticas con su detalle.
        /// </summary>
        private List<PolicyAccess> LoadPoliticas(int idUsuario, int idSucursal)
        {
            List<PolicyAccess> Politicas = null;
            try
            {
                // Used only by LoadProcesos, which attaches these rows to processes by IdProceso.
                FunctionSQL fnUsuariosPoliticas = new FunctionSQL("dbo", "fxUsuarioPoliticas", Connection, Transaction);
                fnUsuariosPoliticas.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                fnUsuariosPoliticas.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                DataTable accesos = fnUsuariosPoliticas.GetTable();
                Politicas = accesos.ToList<PolicyAccess>();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar las políticas del usuario", ex);
            }
            return Politicas;  
        }

        /// <summary>
        /// Asigna la Política al usuario en la sucursal indicada
        /// </summary>
        private void AddPolitica(int idUsuario, int idSucursal, int idPolitica)
        {
            try
            {
                StoredProcedure spUsuarioPoliticaINS = new StoredProcedure("dbo", "UsuarioPoliticaINS", Connection, Transaction);
                spUsuarioPoliticaINS.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                spUsuarioPoliticaINS.Parameters.Add("@IdPolitica", DbType.Int32).Value = idPolitica;
                spUsuarioPoliticaINS.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                // The audit values come from the current session, as in AddProceso, so
                // Session.User must be loaded.
                spUsuarioPoliticaINS.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                spUsuarioPoliticaINS.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
                spUsuarioPoliticaINS.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al asignar la política al usuario.", ex);
            }
        }

        /// <summary>
        /// Elimina la Política del usuario
        /// </summary>
        private void RemovePolitica(int idUsuario, int idSucursal, int idPolitica)
        {
            try
            {
                StoredProcedure spUsuarioPoliticaDEL = new StoredProcedure("dbo", "UsuarioPoliticaDEL", Connection, Transaction);
                spUsuarioPoliticaDEL.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                spUsuarioPoliticaDEL.Parameters.Add("@IdPolitica", DbType.Int32).Value = idPolitica;
                spUsuarioPoliticaDEL.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                spUsuarioPoliticaDEL.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al quitar la política del usuario.", ex);
            }
        }

        /// <summary>
        /// The shorter constructors chain here with null for the missing connection and
        /// transaction; both are stored before any method creates a command.
        /// </summary>
        public UsuarioService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) 
            : base("dbo","Usuarios",sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public UsuarioService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {
        }

        public UsuarioService(Guid sessionID) : this(sessionID, null)
        {
        }

        /// <summary>
        /// Carga todos los datos adicionales del usuario
        /// </summary>
        private void LoadInfo(UsuarioInfo usuario)
        {
            // ItemInfo must already hold the user's row, filled by base.GetDetail or
            // GetDetailFromRow, which is why both callers run this afterwards. The password is
            // decrypted with the default key, the inverse of the encryption in Update.
            string password = CryptManager.Decrypt(ItemInfo["Password"].ToString());                
            usuario.Password = password;
            usuario.DomainUser = ItemInfo["DomainUser"].ToString();
            usuario._IsAdministrator = (bool)ItemInfo["IsAdministrator"];
            usuario._IdPersona = (int)ItemInfo["IdPersona"];
            usuario.Correo = ItemInfo["Correo"].ToString();
            usuario.IdRol = (int)ItemInfo["IdRol"];
            // The Foto column is read as a Guid string: Guid.Empty means no photo is loaded, and a
            // value that is not a Guid makes Guid.Parse throw FormatException.
            if (Guid.Parse(ItemInfo["Foto"].ToString()) != Guid.Empty)
            {
                FileService srvFile = new FileService(SessionID, Connection, Transaction);
                usuario.Foto = srvFile.Load(Guid.Parse(ItemInfo["Foto"].ToString()));
            }
            //Cargar la info de la persona asociada al usuario
            PersonaService srvPersona = new PersonaService(SessionID, Connection, Transaction);
            // The persona is filled into the existing usuario.Persona object using the IdPersona
            // read above, without a status check.
            srvPersona.GetDetail(usuario._IdPersona, usuario.Persona, false);
            //Cargar la lista de grupos a los que pertenece
            usuario.Grupos = LoadGroups(usuario.Identity);            
            //Cargar las empresas a las que tiene acceso
            EmpresaService srvEmpresa = new EmpresaService(SessionID, Connection, Transaction);
            // Groups, companies and branches are keyed by usuario.Identity, which the preceding
            // base load must have set.
            usuario.Empresas = srvEmpresa.LoadList(usuario.Identity);
            //Cargar la lista de sucursales a las que tiene acceso
            usuario.Sucursales = LoadBranchAccess(usuario.Identity);
        }
        
        /// <summary>
        /// Guarda la información de los grupos del usuario
        /// </summary>
        private void SaveGroups(int idUsuario, List<GrupoItem> grupos)
        {          
            //Borra
            grupos.FindAll(g => g.State == "DELETED" && g.ID > 0).ForEach(g =>
            {
                // Deletion runs first and skips entries whose ID is 0 or below, so a DELETED entry
                // with ID 0 makes no database call.
                RemoveGroup(idUsuario, g.ID);
            });     

            //Agrega los nuevos grupos
            grupos.FindAll(g => g.State == "ADDED").ForEach(g =>
            {
                // ADDED entries are inserted whatever their ID; entries in any other state are
                // left untouched.
                AddGroup(idUsuario, g.ID);
            });
        }

        public override UsuarioInfo Create()
        {
            return new UsuarioInfo();
        }

        public override void GetDetail(int idUsuario, UsuarioInfo usuario, bool checkStatus)
        {
            // The base load fills usuario and ItemInfo before LoadInfo reads the remaining
            // columns.
            base.GetDetail(idUsuario, usuario, checkStatus);
            LoadInfo(usuario);
        }

        public UsuarioInfo GetDetail(string userName)
        {
            FunctionSQL fnUsuarioByUserName = new FunctionSQL("dbo", "fxUsuarioByUserName", Connection, Transaction);
            fnUsuarioByUserName.Parameters.Add("@UserName", DbType.String).Value = userName;
            DataTable dtUsuario = fnUsuarioByUserName.GetTable();
            // No rows raises a BusinessException; with several rows only the first is used.
            if (dtUsuario.Rows.Count > 0)
            {
                UsuarioInfo usuario = new UsuarioInfo();
                GetDetailFromRow(dtUsuario.Rows[0],usuario);
                LoadInfo(usuario);
                return usuario;
            }
            else throw new BusinessException("No se encontró el usuario: " + userName);
        }

        public override UsuarioInfo GetDetailFromCache(int itemID)
        {
            // The password is blanked on the object taken from the base cache lookup before it is
            // returned.
            UsuarioInfo usuario = base.GetDetailFromCache(itemID);
            //No exportar el password
            usuario.Password = String.Empty;
            return usuario;
        }

        public override void Delete(int itemID)
        {
            UsuarioInfo usrInfo = new UsuarioInfo();
            // The full detail is loaded, LoadInfo included, only to read Code.
            GetDetail(itemID, usrInfo, false);
            //No permitir borrar al usuario administrador ni al usuario del sistema
            if (usrInfo.Code.Trim() == "admin" || usrInfo.Code.Trim() == "system")
            {
                // The code check trims but is case-sensitive, so only exactly "admin" or "system"
                // are blocked, while Update lowercases before comparing.
                throw new BusinessException("No es posible borrar el usuario por que es un usuario de sistema.");
            }
            base.Delete(itemID);
        }

        public override UsuarioInfo Update(UsuarioInfo usuario)
        {
            //No se podrá guardar el registro que corresponda al usuario del sistema
            if (usuario.Identity > 0 && usuario.Code.Trim().ToLower() == "system")
            {
                // Only existing records are guarded: with Identity 0 a user coded system can still
                // be saved, and this comparison ignores case and surrounding spaces.
                throw new BusinessException("No es posible realizar cambios al usuario del sistema.");
            }
			// The password is encrypted before any write, so a failure here stops the update
			// before the persona or the photo are saved.
			string passwordEncrypted = CryptManager.Encrypt(usuario.Password);
			//Guarda la información de la persona relacionada con el usuario
			PersonaService srvPersona = new PersonaService(SessionID, Connection, Transaction);
            // The persona is saved first so that its Identity is available for @IdPersona below.
            usuario.Persona = srvPersona.Update(usuario.Persona);
            //Guarda la foto del usuario en caso de ser nueva
            if (usuario.Foto.IsNew())
            {
                // Only a new photo is saved and tagged with owner dbo-Usuarios; an existing one
                // keeps its ID for @Foto.
                usuario.Foto.Owner = "dbo-Usuarios";
                FileService srvFile = new FileService(SessionID, Connection, Transaction);
                usuario.Foto = srvFile.Save(usuario.Foto);
            }
            // These parameters are added to the base's SPUpdate ahead of the base.Update call
            // below.
            SPUpdate.Parameters.Add("@IdPersona", DbType.Int32).Value = usuario.Persona.Identity;
            SPUpdate.Parameters.Add("@Password", DbType.String).Value = passwordEncrypted;
            SPUpdate.Parameters.Add("@DomainUser", DbType.String).Value = usuario.DomainUser;
            SPUpdate.Parameters.Add("@Correo", DbType.String).Value = usuario.Correo;
            SPUpdate.Parameters.Add("@IdRol", DbType.Int32).Value = usuario.IdRol;
            SPUpdate.Parameters.Add("@Foto", DbType.Guid).Value = usuario.Foto.ID;
            //Actualiza el registro del usuario
            UsuarioInfo usuarioInfo = base.Update(usuario);
            // Groups are saved after the base update, using the returned Identity, so a newly
            // created user already has its ID.
            SaveGroups(usuarioInfo.Identity, usuario.Grupos);
            // The returned object receives the caller's group list as passed in, with its State
            // markers unchanged.
            usuarioInfo.Grupos = usuario.Grupos;
            return usuarioInfo;
        }

        //Sobreescribe el método ValidateInfo de la clase base para validar que el password no esté vacío
        protected override bool ValidateInfo(UsuarioInfo info)
        {
            // Whitespace-only passwords are rejected as empty; a null Password would throw
            // NullReferenceException on Trim.
            if (info.Password.Trim() == String.Empty)
                throw new BusinessException("El password no puede estar vacío");            
            return base.ValidateInfo(info);
        }
    }
}
