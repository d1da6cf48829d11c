/*
 * Lists the services of one order, identified by the string IdOrden, under a validated session,
 * besides the inherited catalog operations.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;

namespace Miratix.Business.Mantenimiento
{
    public class ServicioFacade : CatalogFacade<ServicioInfo, ServicioService>
    {
        #region Methods

        public List<ServicioItem> LoadList(Guid sessionID, string IdOrden)
        {
            this.ValidateSession(sessionID);
            List<ServicioItem> info = null;

            // The service is built locally rather than stored in Service. Because info starts as
            // null, the caller receives null when HandlException returns without throwing, and the
            // connection is still closed in finally.
            try
            {
                Connection = DataServices.OpenConnection();
                ServicioService eService = new ServicioService(sessionID, Connection);
                info = eService.LoadList(IdOrden);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return info;
        }

        #endregion

        #region Constructors

        public ServicioFacade()
            : base(new ServicioService())
        {
        }

        #endregion
    }
}
