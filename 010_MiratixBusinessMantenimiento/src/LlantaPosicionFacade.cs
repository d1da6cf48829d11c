/*
 * Lists tire positions for one branch under a validated session, on top of the catalog operations
 * inherited from CatalogFacade.
 */
using System.Collections.Generic;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    public class LlantaPosicionFacade : CatalogFacade<LlantaPosicionInfo, LlantaPosicionService>
    {
        #region Constructors

        public LlantaPosicionFacade()
            : base(new LlantaPosicionService())
        { }

        #endregion

        #region Methods

        public List<LlantaPosicionItem> LoadList(System.Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);

            List<LlantaPosicionItem> infoList = new List<LlantaPosicionItem>();
            // Each call opens a new connection and replaces the shared Connection and Service
            // properties. If HandlException returns rather than throws, the empty list created
            // above is returned, and the connection is closed in finally either way.
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new LlantaPosicionService(sessionID, Connection);
                infoList = Service.LoadList(idSucursal);
            }
            catch (System.Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return infoList;
        }

        #endregion
    }
}
