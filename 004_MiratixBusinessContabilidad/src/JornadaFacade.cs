/*
 * Facade for JornadaInfo entries with a branch-filtered list for selection controls. It opens a
 * connection, runs a JornadaService bound to it and closes the connection in finally.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class JornadaFacade : CatalogFacade<JornadaInfo, JornadaService>
    {
        public JornadaFacade() : base(new JornadaService()) { }

        public DataTable GetJornadaCBO(Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);

            DataTable result = null;
            try
            {
                Connection = DataServices.OpenConnection();
                // Receives the facade's current Transaction member; this method begins no
                // transaction.
                JornadaService srvRiesgo= new JornadaService(sessionID, Connection, Transaction);
                result = srvRiesgo.GetJornadaCBO(idSucursal);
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
