/*
 * Facade for TipoContratoInfo entries with an unfiltered list for selection controls. It opens a
 * connection, runs a TipoContratoService on it and closes the connection in finally.
 */
using System;
using System.Data;

using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class TipoContratoFacade : CatalogFacade<TipoContratoInfo, TipoContratoService>
    {
        public TipoContratoFacade() : base(new TipoContratoService())
        {
        }

        public DataTable LoadCbo(Guid sessionID)
        {
            ValidateSession(sessionID);
            DataTable result = null;

            try
            {
                Connection = DataServices.OpenConnection();
                // Receives the facade's current Transaction member; no transaction is begun here.
                TipoContratoService srvTipoContrato = new TipoContratoService(sessionID, Connection, Transaction);

                result = srvTipoContrato.LoadCbo();
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            // Null when the service threw and HandlException absorbed the error.
            return result;
        }
    }
}
