/*
 * Facade for EjercicioTipoInfo entries that adds a list filtered by branch id. It validates the
 * session, opens a connection, binds a new EjercicioTipoService to it and closes the connection in
 * finally.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;
using System.Data;

namespace Miratix.Business.Contabilidad
{ 
    public class EjercicioTipoFacade : CatalogFacade<EjercicioTipoInfo, EjercicioTipoService>
    {
         public EjercicioTipoFacade(): base(new EjercicioTipoService())
        {
        }

        public DataTable LoadList(Guid sessionID, int IdSucursal)
        {
            ValidateSession(sessionID);
            DataTable result = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new EjercicioTipoService(sessionID, Connection);
                result = Service.LoadList(IdSucursal);
            }
            catch (Exception exv)
            {
                HandlException(exv);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            // Null when the service call failed and HandlException absorbed the error.
            return result;
        }

    }
}
