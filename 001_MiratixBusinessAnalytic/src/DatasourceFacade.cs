/*
 * Exposes datasource catalog operations on top of the generic catalog facade. LoadList validates
 * the session, opens a connection into the shared Connection member, runs a DatasourceService
 * bound to that session and connection, and closes the connection in a finally block.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Miratix.Data;

namespace Miratix.Business.Analytic
{
    /// <summary>
    /// Fachada que proporciona la funcionalidad de 
    /// acceso a los datos de los Origenes de Datos 
    /// </summary>
    public class DatasourceFacade : CatalogFacade<DatasourceInfo, DatasourceService>
    {
        public DatasourceFacade()
            : base(new DatasourceService())
        {
        }

        /// <summary>
        /// Returns the datasource list for branch idSucursal. If the load fails and HandlException
        /// returns normally, the caller gets the empty table created up front rather than null.
        /// </summary>
        public DataTable LoadList(Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);
            DataTable table = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new DatasourceService(sessionID, Connection);
                table = Service.LoadList(idSucursal);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return table;
        }
    }
}
