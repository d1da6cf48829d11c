/*
 * Facade for FormaPagoInfo entries that adds a list filtered by branch id. It validates the
 * session and opens a connection, then binds a new FormaPagoService and closes the connection in
 * finally.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;
using System.Data;

namespace Miratix.Business.Contabilidad
{
    public class FormaPagoFacade : CatalogFacade<FormaPagoInfo, FormaPagoService>
    {
         public FormaPagoFacade(): base(new FormaPagoService())
        {
        }

        public DataTable LoadList(Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);
            DataTable result = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new FormaPagoService(sessionID, Connection);
                result = Service.LoadList(idSucursal);
            }
            catch (Exception exv)
            {
                HandlException(exv);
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
