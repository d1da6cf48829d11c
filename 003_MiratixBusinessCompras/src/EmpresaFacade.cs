/*
 * Exposes the company catalog plus GetInfoBuzon, which validates the session, opens a connection,
 * reads a table through EmpresaService and closes the connection in finally.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Data;

namespace Miratix.Business.Compras
{
    public class EmpresaFacade: CatalogFacade<EmpresaInfo, EmpresaService>
    {
        public EmpresaFacade() : base(new EmpresaService())
        {

        }

        /// <summary>
        /// Takes no argument besides the session id, and returns null if the call fails and
        /// HandlException returns.
        /// </summary>
        public DataTable GetInfoBuzon(Guid sessionID)
        {
            ValidateSession(sessionID);

            DataTable Data = null;

            try
            {
                Connection = DataServices.OpenConnection();
                EmpresaService service = new EmpresaService(sessionID, Connection, Transaction);
                Data = service.GetInfoBuzon();
            }
            catch (Exception ex) { HandlException(ex); }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return Data;
        }
    }
}
