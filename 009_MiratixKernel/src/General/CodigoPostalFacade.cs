/*
 * Exposes a session-checked keyword search over postal codes, filtered by state. The method opens
 * its own connection, delegates to a service bound to the session and closes the connection in a
 * finally block.
 */
namespace Miratix.Kernel.General
{
    #region Directivas

    using System;
    using System.Collections.Generic;

    using Miratix.Data;

    using Miratix.Kernel.Business;
    #endregion
    public class CodigoPostalFacade : CatalogFacade<CodigoPostalInfo, CodigoPostalService>
    {
        #region Constructor's
        public CodigoPostalFacade()
            : base(new CodigoPostalService())
        {
        }
        #endregion
        /// <summary>
        /// Returns null when the search fails and HandlException does not rethrow. Any other result
        /// is whatever list the service built from the query table.
        /// </summary>
        public List<CodigoPostalItem> SearchKeyword(Guid sessionID, Int32 idBrach, String keyword, Int32 idEstado)
        {
            List<CodigoPostalItem> search = null;

            // Validation happens outside the try, so an invalid session never opens a connection.
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();

                CodigoPostalService service = new CodigoPostalService(sessionID, this.Connection);

                search = service.SearchKeyword(idBrach,keyword, idEstado);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                // This runs on both success and failure, so no connection is left open.
                DataServices.CloseConnection(this.Connection);
            }

            return search;
        }
    }
}
