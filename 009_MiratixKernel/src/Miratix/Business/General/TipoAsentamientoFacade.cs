/*
 * Catalog facade for TipoAsentamientoInfo that loads its list through a TipoAsentamientoService
 * bound to a newly opened connection.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;

namespace Miratix.Business.General
{
    public class TipoAsentamientoFacade : CatalogFacade<TipoAsentamientoInfo, TipoAsentamientoService>
    {
        public TipoAsentamientoFacade() : base(new TipoAsentamientoService())
        {
        }

        /// <summary>
        /// The session is checked before any connection opens. Failures go to HandlException, and
        /// if that returns, the result is null. The connection is closed in finally on every path.
        /// </summary>
        public DataTable LoadList(Guid sessionID)
        {
            ValidateSession(sessionID);

            DataTable dataTable = null;

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new TipoAsentamientoService(sessionID, Connection);

                dataTable = Service.LoadList();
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
