/*
 * Base service that carries a session ID, the session that ID resolves to, and the connection and
 * transaction the caller passes in.
 */
using System;
using System.Data;
using Miratix.Kernel.Security;

namespace Miratix.Kernel
{
    public class Service : IService
    {
        private Guid _SessionID;

        private SessionInfo _Session;

        public IDbConnection Connection { get; set; }
        public IDbTransaction Transaction { set; get; }

        /// <summary>
        /// Setting a non-empty ID looks the session up in Server.Sessions, so Server.Initialize
        /// must have run first. Guid.Empty skips the lookup and leaves Session unchanged, which is
        /// null for a new instance.
        /// </summary>
        protected internal Guid SessionID
        {
            set
            {
                _SessionID = value;
                if (_SessionID != Guid.Empty)
                    _Session = Server.Sessions[_SessionID];
            }
            get { return _SessionID; }
        }

        public SessionInfo Session { get { return _Session; } }

        public Service(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
        {
            SessionID = sessionID;
            Connection = connection;
            Transaction = transaction;
        }
    }

}
