using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Defines a facade class that provides methods to access the <see cref="TipoEventoInfo"/> objects.
    /// </summary>
    public class TipoEventoFacade : CatalogFacade<TipoEventoInfo, TipoEventoService>
    {
        /// <summary>
        /// Retrieves a DataTable containing the list of event types
        /// </summary>
        /// <param name="sessionID">The identifier of the user's session.</param>
        public DataTable LoadList(Guid sessionID)
        {
            // The session is checked before a connection is opened, so an invalid session never
            // touches the database.
            ValidateSession(sessionID);
            DataTable dt = null;
            try
            {
                Connection = DataServices.OpenConnection();
                // The service is rebuilt on the open connection, replacing the one made without a
                // connection in the constructor.
                base.Service = new TipoEventoService(sessionID, Connection);
                dt = base.Service.LoadList();
            }
            catch (Exception ex)
            {
                // If HandlException does not rethrow, the method returns null.
                HandlException(ex);
            }
            finally
            {
                // The connection is closed on every path, including failures.
                DataServices.CloseConnection(Connection);
            }

            return dt;
        }

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="TipoEventoFacade"/> class.
        /// </summary>
        public TipoEventoFacade() : base(new TipoEventoService()) { }
        #endregion
    }
}
