/*
 * Facade for PACInfo entries with an unfiltered list. It validates the session, opens a
 * connection, binds a new PACService and closes the connection in finally.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;
using System.Data;

namespace Miratix.Business.Contabilidad
{
    public class PACFacade : CatalogFacade<PACInfo, PACService>
    {
        public PACFacade() : base(new PACService()) { }

        public DataTable LoadList(Guid sessionID)
        {
            ValidateSession(sessionID);
            DataTable result = null;

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new PACService(sessionID, Connection);

                result = Service.LoadList();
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
