/*
 * Loads the TipoCombustible item list through TipoCombustibleService, using a connection opened
 * for this call and closed in finally. The session is validated before any database work, and
 * failures go to HandlException instead of propagating directly.
 */
using System;
using System.Collections.Generic;


using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Mantenimiento
{
    public class TipoCombustibleFacade : CatalogFacade<TipoCombustibleInfo, TipoCombustibleService>
    {
        public List<TipoCombustibleItem> LoadList(Guid sessionID)
        {
            base.ValidateSession(sessionID);

            List<TipoCombustibleItem> listaTipoCombustible = new List<TipoCombustibleItem>();

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new TipoCombustibleService(sessionID, Connection);

                listaTipoCombustible = Service.LoadList();

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                // Runs whether or not loading failed, so the connection opened above is released.
                DataServices.CloseConnection(Connection);
            }
            return listaTipoCombustible;
        }

        public TipoCombustibleFacade()
            : base(new TipoCombustibleService())
        { }
    }
}
