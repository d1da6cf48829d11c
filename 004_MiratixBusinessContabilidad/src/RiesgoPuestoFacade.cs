/*
 * Facade for RiesgoPuestoInfo entries with a branch-filtered list for selection controls. It opens
 * a connection, runs a RiesgoPuestoService bound to it and closes the connection in finally.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class RiesgoPuestoFacade : CatalogFacade<RiesgoPuestoInfo, RiesgoPuestoService>
    {
        public RiesgoPuestoFacade() : base(new RiesgoPuestoService()) { }

        public DataTable GetRiesgoPuestoCBO(Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);

            DataTable result = null;
            try
            {
                Connection = DataServices.OpenConnection();
                // Receives the facade's current Transaction member; this method begins no
                // transaction.
                RiesgoPuestoService srvRiesgo= new RiesgoPuestoService(sessionID, Connection, Transaction);
                result = srvRiesgo.GetRiesgoPuestoCBO(idSucursal);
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
