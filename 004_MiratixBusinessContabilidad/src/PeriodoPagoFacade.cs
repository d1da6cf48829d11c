/*
 * Facade for PeriodoPagoInfo entries with an unfiltered list for selection controls. It opens a
 * connection, runs a PeriodoPagoService on it and closes the connection in finally.
 */
using System;
using System.Data;

using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class PeriodoPagoFacade : CatalogFacade<PeriodoPagoInfo, PeriodoPagoService>
    {
        public PeriodoPagoFacade() : base(new PeriodoPagoService())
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
                PeriodoPagoService srvPeriodoPago = new PeriodoPagoService(sessionID, Connection, Transaction);

                result = srvPeriodoPago.LoadCbo();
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
