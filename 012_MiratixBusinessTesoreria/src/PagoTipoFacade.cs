/*
 * Adds a branch-filtered PagoTipo list to the catalog facade for PagoTipoInfo and PagoTipoService.
 */
using Miratix.Kernel.Business;
using Miratix.Data;
using System;
using System.Data;

namespace Miratix.Business.Tesoreria
{
    public class PagoTipoFacade : CatalogFacade<PagoTipoInfo, PagoTipoService>
    {
        public PagoTipoFacade()
            : base(new PagoTipoService())
        {
        }
        
        /// <summary>
        /// Checks the session, opens a connection, runs the list for the given branch without a
        /// transaction and closes it in finally; returns null if the call fails and HandlException
        /// returns.
        /// </summary>
        public DataTable LoadList(Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);
            DataTable dataTable = null;
            try
            {
                Connection = DataServices.OpenConnection();
                PagoTipoService service = new PagoTipoService(sessionID, Connection);
                dataTable = service.LoadList(idSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dataTable;
        }
    }
}
