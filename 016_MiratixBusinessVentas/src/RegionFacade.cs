/*
 * Fetches a company's region list as a DataTable for a valid session. It opens a connection and
 * binds a new RegionService to the session and that connection for the call. Exceptions go to the
 * inherited handler, and the connection is closed on every path.
 */
using System; 
using Miratix.Data; 
using System.Data;
using Miratix.Kernel.Business; 

namespace Miratix.Business.Ventas { 
    public class RegionFacade : CatalogFacade<RegionInfo, RegionService>
    {
        public DataTable LoadList(Guid sessionID, int idEmpresa)
        {
            ValidateSession(sessionID);
            DataTable regiones = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new RegionService(sessionID, Connection);
                regiones = Service.LoadList(idEmpresa);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            // If the handler returns instead of rethrowing, this is still null.
            return regiones;
        }

        public RegionFacade() : base(new RegionService())
        { 
        }
    } 
} 
