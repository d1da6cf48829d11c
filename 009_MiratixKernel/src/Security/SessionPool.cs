/*
 * Keeps login sessions keyed by GUID in a dictionary and chooses its behavior on each call from
 * Server.SessionStorage. In memory mode the dictionary is the whole store. In database mode it is
 * a cache in front of database functions and stored procedures, which are consulted when a session
 * is missing from the cache or looks expired there. Expiry compares ExpirationDate with the
 * current UTC time only when Server.SessionTimeout is positive, and sessions whose user code is
 * system never expire. Add, Remove and Renew update the dictionary and, in database mode, the
 * database; each method that talks to the database opens and closes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Security;
using Miratix.Data;
using Miratix.Kernel.Common;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.Security
{
    public class SessionPool
    {
        /// <summary>
        /// Maps session ID to SessionInfo; in database mode it holds only the sessions added or
        /// loaded through this instance.
        /// </summary>
        private Dictionary<Guid, SessionInfo> Sessions;

        public SessionPool() 
        {
            Sessions = new Dictionary<Guid, SessionInfo>();
        }

        /// <summary>
        /// Returns null rather than throwing for an unknown ID. In database mode a session found
        /// only in the database is loaded and cached through GetSession, which checks existence a
        /// second time.
        /// </summary>
        public SessionInfo this[Guid sessionID]
        {
            get 
            {
                if (Contains(sessionID))
                {
                    SessionInfo session = GetSession(sessionID);
                    return session;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Throws SecurityException when the ID is unknown, and BusinessException when it has
        /// expired, after removing the session. Returns normally for a valid session, and does
        /// nothing for any storage setting other than memory or database.
        /// </summary>
        public void Validate(Guid sessionID)
        {
            if (Server.SessionStorage == "memory")
            {
                if (Sessions.ContainsKey(sessionID))
                {
                    SessionInfo session = Sessions[sessionID];
                    if (!ValidateTimeout(session))
                    {
                        Remove(sessionID);
                        throw new BusinessException("La sesión " + sessionID.ToString() + " ya ha expirado.");
                    }
                }
                else
                {
                    throw new SecurityException("No se encontró el ID de sesión: " + sessionID.ToString());
                }
            }
            else if (Server.SessionStorage == "database")
            {
                if (Contains(sessionID))
                {
                    // The database is consulted only when the session is not cached or the cached
                    // copy has expired, so a later expiration stored in the database still keeps
                    // the session valid.
                    if (!Sessions.ContainsKey(sessionID) || !ValidateTimeout(Sessions[sessionID]))
                    {
                        if (!ValidateDBSession(sessionID))
                        {
                            // Remove clears both the cached entry and the database row before the
                            // exception is raised.
                            Remove(sessionID);
                            throw new BusinessException("La sesión " + sessionID.ToString() + " ya ha expirado.");
                        }
                    }
                }
                else
                {
                    throw new SecurityException("No se encontró el ID de sesión: " + sessionID.ToString());
                }
            }
        }


        /// <summary>
        /// Makes the same decisions as Validate but reports them instead of throwing or removing;
        /// unknown IDs and unsupported storage settings count as expired.
        /// </summary>
        public bool IsExpired(Guid sessionID)
        {
            if (Server.SessionStorage == "memory")
            {
                if (Sessions.ContainsKey(sessionID))
                {
                    SessionInfo session = Sessions[sessionID];
                    return !ValidateTimeout(session);
                }
                else
                {
                    return true;
                }
            }
            else if (Server.SessionStorage == "database")
            {
                if (Contains(sessionID))
                {
                    if (!Sessions.ContainsKey(sessionID) || !ValidateTimeout(Sessions[sessionID]))
                    {
                        return !ValidateDBSession(sessionID);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns true (still valid) when SessionTimeout is not positive or the user code is
        /// system; otherwise the session is valid only strictly before ExpirationDate. Dereferences
        /// session.User, so it must be set.
        /// </summary>
        private bool ValidateTimeout(SessionInfo session)
        {
            #region Validación de fecha de expiración
            if (Server.SessionTimeout > 0 && session.User.Code != "system")
            {
                return DateTimeOffset.UtcNow < session.ExpirationDate;
            }
            else
            {
                return true;
            }
            #endregion
        }

        /// <summary>
        /// In database mode a cache hit answers without a query; otherwise ExistsDB asks the
        /// database. Unsupported storage settings throw here, which also makes the indexer throw
        /// for them.
        /// </summary>
        public bool Contains(Guid sessionID)
        {
            if (Server.SessionStorage == "memory")
                return Sessions.ContainsKey(sessionID);
            else if (Server.SessionStorage == "database")
            {
                if (Sessions.ContainsKey(sessionID))
                {
                    // Si la sesión ya esta en la lista(Sessions) se regresa como tal.
                    return true;
                }
                else
                {
                    return this.ExistsDB(sessionID);
                }
            } 
            else 
                throw new Exception("Se configuró un almacén de sesiones no soportado: " + Server.SessionStorage);
        }

        /// <summary>
        /// The caller must have confirmed existence, because in memory mode a missing key throws
        /// KeyNotFoundException. In database mode a session found only in the database is
        /// deserialized and added to the cache, so later calls skip the query.
        /// </summary>
        private SessionInfo GetSession(Guid sessionID)
        {
            if (Server.SessionStorage == "memory")
                return Sessions[sessionID];
            else if (Server.SessionStorage == "database")
            {
                if (Sessions.ContainsKey(sessionID))
                {
                    // Comparto lo que contiene la variable 'Sessions'
                    return Sessions[sessionID];
                }
                else if (this.ExistsDB(sessionID))
                {
                    SessionInfo session = GetSessionFromDB(sessionID);
                    Sessions.Add(sessionID, session);
                    return session;
                }
                else
                    return null;
            }
            else
                throw new Exception("Se configuró un almacén de sesiones no soportado: " + Server.SessionStorage);
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate ID before anything is written to the database. In
        /// database mode CreateDBSession also blanks the user's password on this same object, so
        /// the cached copy loses it too.
        /// </summary>
        public void Add(Guid sessionID, SessionInfo session)
        {
            Sessions.Add(sessionID, session);
            if (Server.SessionStorage == "database")
                CreateDBSession(session);
        }
        
        /// <summary>
        /// Removing an absent key does nothing in the dictionary, while in database mode the delete
        /// procedure runs regardless.
        /// </summary>
        public void Remove(Guid sessionID) 
        {
            Sessions.Remove(sessionID);
            if (Server.SessionStorage == "database")
                this.DeleteDBSession(sessionID);
        }
        
        /// <summary>
        /// Moves expiry forward from now: with SessionTimeout 20 the new ExpirationDate is UtcNow
        /// plus 20 minutes. In database mode the stored procedure computes the date and any cached
        /// copy takes the returned value, so both agree. Unknown IDs are ignored in memory mode.
        /// </summary>
        public void Renew(Guid sessionID)
        {
            if (Server.SessionStorage == "memory")
            {
                if (Sessions.ContainsKey(sessionID))
                {
                    SessionInfo session = Sessions[sessionID];
                    session.ExpirationDate = DateTimeOffset.UtcNow.AddMinutes(Server.SessionTimeout);
                }
            }
            else if (Server.SessionStorage == "database")
            {
                DateTimeOffset expirationDate = this.RenewDBSession(sessionID);
                if (Sessions.ContainsKey(sessionID))
                {
                    SessionInfo session = Sessions[sessionID];
                    session.ExpirationDate = expirationDate;
                }
            }
        }
        
        /// <summary>
        /// Memory mode filters the local dictionary and database mode queries the database; any
        /// other storage setting returns null rather than an empty list.
        /// </summary>
        public List<SessionItem> GetUserSessions(string userName)
        {
            if (Server.SessionStorage == "memory")
            {
                return this.GetLocalUserSessions(userName);
            }
            else if (Server.SessionStorage == "database")
            {
                return this.GetUserSessionsDB(userName);
            }
            else
                return null;
        }

        public void RemoveExpiredSessions()
        {
            #region Elimina las sesiones locales expiradas
            if (Server.SessionStorage == "memory")
            {
                // ToList snapshots the expired keys first, because removing entries from a
                // Dictionary while enumerating it throws.
                foreach (Guid key in Sessions.Where(kv => !ValidateTimeout(kv.Value)).Select(kv => kv.Key).ToList())
                    Sessions.Remove(key);
            }
            #endregion
            #region Elimina las sesiones de la BD expiradas
            else if (Server.SessionStorage == "database")
            {
                // Only cached entries are pruned here; rows in the database are deleted separately
                // by RemoveExpiredSessionsDB, which takes its list of expired rows from a database
                // function.
                foreach (Guid key in Sessions.Where(kv => !ValidateTimeout(kv.Value)).Select(kv => kv.Key).ToList())
                    Sessions.Remove(key);
                this.RemoveExpiredSessionsDB();
            }
            #endregion
        }

        /// <summary>
        /// Matches sessions whose User.Code equals userName and projects each one to a SessionItem
        /// with its ID, user identity, login date and expiry.
        /// </summary>
        private List<SessionItem> GetLocalUserSessions(string userName)
        {
            //recorro la lista de sesiones locales buscando las del usuario y regreso una lista de sessionItems
            return (Sessions.ToList().FindAll(kp => kp.Value.User.Code == userName).Select(kp => 
                new SessionItem()
                {
                    SessionID = kp.Value.SessionID,
                    UserID = kp.Value.User.Identity,
                    CreateDate = kp.Value.LoginDate,
                    ExpirationDate = kp.Value.ExpirationDate
                })).ToList();
        }

        /// <summary>
        /// Finds the first session whose user code is system. In database mode, when none is
        /// cached, it falls back to the database; that session is loaded directly and not cached,
        /// so each fallback repeats the queries.
        /// </summary>
        public SessionInfo GetSystemSession()
        {
            if (Server.SessionStorage == "memory")
            {
                SessionInfo systemSession = Sessions.Select(kv => kv.Value).ToList().Find(delegate(SessionInfo s) { return s.User.Code == "system"; });
                return systemSession;
            }
            else if (Server.SessionStorage == "database")
            {
                SessionInfo systemSession = Sessions.Select(kv => kv.Value).ToList().Find(delegate(SessionInfo s) { return s.User.Code == "system"; });
                if (systemSession == null)
                {
                    Guid sessionId = GetSystemSessionDB();
                    if (sessionId != Guid.Empty)
                        systemSession = this.GetSessionFromDB(sessionId);
                    else
                        systemSession = null;
                }
                return systemSession;
            }
            else
                return null;
        }

        #region [Métodos de Base de Datos]

        /// <summary>
        /// Judges validity by the expiration stored in the database. It returns true while UtcNow
        /// is before that date or when timeouts are off, and after that date only for the system
        /// user. The GetSession call may load the session into the cache as a side effect.
        /// </summary>
        private bool ValidateDBSession(Guid sessionID)
        {
            #region Validación de fecha de expiración
            if (Server.SessionTimeout > 0)
            {
                DateTimeOffset dbDate = this.GetDBExpirationDate(sessionID);
                if (DateTimeOffset.UtcNow >= dbDate)
                {
                    // La fecha de expiración ya expiró. 
                    // Valido si es la sesión del sistema.
                    SessionInfo session = GetSession(sessionID);
                    return session.User.Code == "system";
                }
                else
                    return true;    // La fecha de expiración aún no expira.
            }
            else
            {
                return true;   // El Servidor está configurado para sesiones sin límite de tiempo de expiración (Timeout == 0)
            }
            #endregion
        }

        /// <summary>
        /// Runs fxSesionExists and casts its scalar to bool; any failure, including a result that
        /// is not a boolean, is wrapped in a general Exception naming the session ID.
        /// </summary>
        private bool ExistsDB(Guid sessionID)
        {
            IDbConnection connection = null;
            bool exists = false;
            try
            {
                connection = DataServices.OpenConnection();
                FunctionSQL fxSesion = new FunctionSQL("dbo", "fxSesionExists", connection);
                fxSesion.Parameters.Add("@SessionID", DbType.Guid).Value = sessionID;
                exists = (bool)fxSesion.GetScalar();
            }
            catch (Exception ex)
            {
                throw new Exception("Error al verificar la existencia de la sesion en la BD: " + sessionID.ToString(), ex);
            }
            finally
            {
                // The finally block closes the connection on success and on failure; the database
                // helpers below follow the same open, try and finally pattern.
                DataServices.CloseConnection(connection);
            }
            return exists;
        }

        private SessionInfo GetSessionFromDB(Guid sessionID)
        {
            IDbConnection connection = null;
            SessionInfo session = null;
            try
            {
                connection = Miratix.Data.DataServices.OpenConnection();
                FunctionSQL fxSesion = new FunctionSQL("dbo", "fxSesion", connection);
                fxSesion.Parameters.Add("@SessionID", DbType.Guid).Value = sessionID;

                // Only the first row is used; its Session column holds the JSON that SessionInfo
                // parses, and no rows leaves session null.
                DataTable sesiones = fxSesion.GetTable();
                if (sesiones.Rows.Count > 0)
                {
                    string session_json = sesiones.Rows[0]["Session"].ToString();
                    session = new SessionInfo(session_json);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error al obtener la sesión de la base de datos: " + sessionID.ToString(), ex);
            }
            finally
            {
                DataServices.CloseConnection(connection);
            }
            return session;
        }

        private void CreateDBSession(SessionInfo session)
        {
            IDbConnection connection = null;
            IDbTransaction transaction = null;
            try
            {
                connection = DataServices.OpenConnection();
                #region Agrega el registro de la sesión en la base de datos
                try
                {
                    transaction = connection.BeginTransaction();
                    // This changes the caller's object before GetJSON serializes it, so the
                    // password is absent from the stored JSON and from the in-memory session.
                    session.User.Password = string.Empty; // Antes de guardar en la base de datos, borra la contraseña del usuario.
                    StoredProcedure spSesionINS = new StoredProcedure("dbo", "SesionINS", connection, transaction);
                    spSesionINS.Parameters.Add("@SessionID", DbType.Guid).Value = session.SessionID;
                    spSesionINS.Parameters.Add("@CreateDate", DbType.DateTimeOffset).Value = session.LoginDate;
                    spSesionINS.Parameters.Add("@ExpirationDate", DbType.DateTimeOffset).Value = session.ExpirationDate;
                    spSesionINS.Parameters.Add("@UserID", DbType.Int32).Value = session.User.Identity;
                    spSesionINS.Parameters.Add("@Session", DbType.String).Value = session.GetJSON();
                    spSesionINS.Execute();

                    // Commits only after the insert succeeds; any failure is rolled back, and the
                    // outer catch wraps it in a SecurityException.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    throw ex;    // Para propagar la Excepción hacia atrás
                }
                #endregion
            }
            catch (Exception ex)
            {
                throw new SecurityException("Error al guardar la sesión en la base de datos.", ex);
            }
            finally
            {
                DataServices.CloseConnection(connection);
            }
        }

        private DateTimeOffset RenewDBSession(Guid sessionID)
        {
            IDbConnection connection = null;
            IDbTransaction transaction = null;
            DateTimeOffset newExpiration = DateTimeOffset.UtcNow;
            try
            {
                connection = DataServices.OpenConnection();
                #region Actualización de la fecha de expiración en la BD
                try
                {
                    transaction = connection.BeginTransaction();
                    StoredProcedure spSesionRenew = new StoredProcedure("dbo", "SesionRenew", connection, transaction);
                    spSesionRenew.Parameters.Add("@SessionID", DbType.Guid).Value = sessionID;
                    spSesionRenew.Parameters.Add("@Timeout", DbType.Int32).Value = Server.SessionTimeout;
                    // InputOutput lets the procedure return the expiration it computed; the value
                    // sent in is overwritten and read back after Execute.
                    spSesionRenew.Parameters.Add("@ExpirationDate", DbType.DateTimeOffset, ParameterDirection.InputOutput).Value = DateTimeOffset.UtcNow;
                    spSesionRenew.Execute();
                    newExpiration = (DateTimeOffset)spSesionRenew.Parameters["@ExpirationDate"].Value;

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    throw ex;
                }
                #endregion
                // Returning inside the try still lets finally close the connection; failures are
                // wrapped in BusinessException instead.
                return newExpiration;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al renovar la sesión almacenada en la base de datos: " + sessionID.ToString(), ex);
            }
            finally
            {
                DataServices.CloseConnection(connection);
            }
        }
        
        private void DeleteDBSession(Guid sessionID)
        {
            IDbConnection connection = null;
            IDbTransaction transaction = null;
            try
            {
                connection = DataServices.OpenConnection();
                #region Eliminación de la sesión en la base de datos
                try
                {
                    transaction = connection.BeginTransaction();
                    StoredProcedure spSesionDEL = new StoredProcedure("dbo", "SesionDEL", connection, transaction);
                    spSesionDEL.Parameters.Add("@SessionID", DbType.Guid).Value = sessionID;
                    // The delete runs in its own transaction; errors are rolled back and wrapped
                    // in a general Exception with the session ID.
                    spSesionDEL.Execute();

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    throw ex;    // Para propagar la Excepción hacia atrás
                }
                #endregion
            }
            catch (Exception ex)
            {
                throw new Exception("Error al eliminar la sesión de la base de datos: " + sessionID.ToString(), ex);
            }
            finally
            {
                DataServices.CloseConnection(connection);
            }
        }

        private DateTimeOffset GetDBExpirationDate(Guid sessionID)
        {
            IDbConnection connection = null;
            DateTimeOffset dbDate = DateTimeOffset.UtcNow;
            try
            {
                connection = Miratix.Data.DataServices.OpenConnection();
                FunctionSQL fxSesionExpiration = new FunctionSQL("dbo", "fxSesionExpiration", connection);
                fxSesionExpiration.Parameters.Add("@SessionID", DbType.Guid).Value = sessionID;
                // The scalar is cast directly to DateTimeOffset, so a result of any other type
                // surfaces as a wrapped exception rather than a default date.
                dbDate = (DateTimeOffset)fxSesionExpiration.GetScalar();
            }
            catch (Exception ex)
            {
                throw new Exception("Error al obtener la fecha de expiración de la sesión: " + sessionID.ToString(), ex);
            }
            finally
            {
                DataServices.CloseConnection(connection);
            }
            return dbDate;
        }

        private List<SessionItem> GetUserSessionsDB(string userName)
        {
            IDbConnection connection = null;
            List<SessionItem> sessions = null;
            try
            {
                connection = Miratix.Data.DataServices.OpenConnection();
                FunctionSQL fxSesionesUsuario = new FunctionSQL("dbo", "fxSesionesUsuario", connection);
                fxSesionesUsuario.Parameters.Add("@UserName", DbType.String).Value = userName;

                DataTable dt = fxSesionesUsuario.GetTable();
                // The ToList extension maps the function's columns onto SessionItem; sessions
                // stays null unless this succeeds, because any failure is rethrown.
                sessions = dt.ToList<SessionItem>();
            }
            catch (Exception ex)
            {
                throw new Exception("Error al obtener las sesiones del usuario: " + userName, ex);
            }
            finally
            {
                DataServices.CloseConnection(connection);
            }
            return sessions;
        }

        private void RemoveExpiredSessionsDB()
        {
            IDbConnection connection = null;
            try
            {
                connection = Miratix.Data.DataServices.OpenConnection();
                FunctionSQL fxSesionesExpiradas = new FunctionSQL("dbo", "fxSesionesExpiradas", connection);
                DataTable dt = fxSesionesExpiradas.GetTable();
                // Each delete opens its own connection and transaction while this query's
                // connection stays open; the first failure stops the loop and leaves later expired
                // rows in place.
                foreach (DataRow row in dt.Rows)
                {
                    Guid sessionID = (Guid)row["SessionID"];
                    this.DeleteDBSession(sessionID);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error al eliminar sesiones expiradas de la bd.", ex);
            }
            finally
            {
                 DataServices.CloseConnection(connection);
            }
        }

        private Guid GetSystemSessionDB()
        {
            IDbConnection connection = null;
            Guid sessionId = Guid.Empty;
            try
            {
                connection = Miratix.Data.DataServices.OpenConnection();
                FunctionSQL fxSesionSystem = new FunctionSQL("dbo", "fxSesionSystem", connection);
                // The scalar is cast to Guid, and GetSystemSession treats Guid.Empty as no system
                // session.
                sessionId = (Guid)fxSesionSystem.GetScalar();
            }
            catch (Exception ex)
            {
                throw new Exception("Error al obtener la sesión del sistema.", ex);
            }
            finally
            {
                DataServices.CloseConnection(connection);
            }
            return sessionId;
        }

        #endregion

    }
}
