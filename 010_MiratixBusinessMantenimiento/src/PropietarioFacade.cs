/*
 * Lists owners for one branch under a validated session, on top of the catalog operations
 * inherited from CatalogFacade.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System.Collections.Generic;
using System;

namespace Miratix.Business.Mantenimiento
{
    public class PropietarioFacade : CatalogFacade<PropietarioInfo, PropietarioService>
    {
        #region Constructors

        public PropietarioFacade()
            : base(new PropietarioService())
        { }

        #endregion

        #region Methods

        public List<PropietarioItem> LoadList(Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);
            List<PropietarioItem> infoList = new List<PropietarioItem>();

            // Every call opens its own connection and replaces the shared Connection and Service
            // properties. If HandlException returns without throwing, the empty list created above
            // comes back, and the connection is closed in finally regardless.
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new PropietarioService(sessionID, Connection);
                infoList = Service.LoadList(idSucursal);
            }
            catch (Exception e)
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
