/*
 * Facade for MetodoPagoInfo entries adding a company-filtered list. It validates the session,
 * opens a connection, binds a new MetodoPagoService to it and closes the connection in finally.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Contabilidad
{
    public class MetodoPagoFacade : CatalogFacade<MetodoPagoInfo, MetodoPagoService>
    {
        public DataTable LoadList(Guid sessionID, int idEmpresa)
        {
            ValidateSession(sessionID);
            DataTable result = null;

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new MetodoPagoService(sessionID, Connection);

                result = Service.LoadList(idEmpresa);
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

        public MetodoPagoFacade() : base(new MetodoPagoService())
        {
        }
    }
}
