/*
 * Facade for TipoRegimenInfo entries with an unfiltered list for selection controls. It opens a
 * connection, runs a TipoRegimenService on it and closes the connection in finally.
 */
using System;
using System.Data;

using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class TipoRegimenFacade : CatalogFacade<TipoRegimenInfo, TipoRegimenService>
    {
        public TipoRegimenFacade() : base(new TipoRegimenService())
        {
        }

        public DataTable LoadCBO(Guid sessionID)
        {
            ValidateSession(sessionID);
            DataTable result = null;

            try
            {
                Connection = DataServices.OpenConnection();
                // Receives the facade's current Transaction member; no transaction is begun here.
                TipoRegimenService srvTipoRegimen= new TipoRegimenService(sessionID, Connection, Transaction);

                result = srvTipoRegimen.LoadCBO();
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            // Null when the service threw and HandlException absorbed it.
            return result;
        }
    }
}
