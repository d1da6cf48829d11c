/*
 * Builds a combo-box DataTable of counting types for one branch on top of the generic catalog
 * facade. The session is checked first. Then a connection is opened and a TipoConteoService is
 * built on it. Any exception goes to HandlException, and the connection is closed in every case.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Distribucion
{    
    public class TipoConteoFacade : CatalogFacade<TipoConteoInfo, TipoConteoService>
    {
        #region Constructors

        public TipoConteoFacade() : base(new TipoConteoService()) { }
        #endregion

        #region Metodos

        public DataTable LoadTipoConteoCBO(Guid sessionID, int idSucursal)
        {
            // Runs outside the try block, so anything it throws reaches the caller directly and no
            // connection is opened.
            ValidateSession(sessionID);

            // Stays null if the load throws and HandlException returns normally, so callers must
            // handle a null table.
            DataTable result = null;

            try
            {
                Connection = DataServices.OpenConnection();

                TipoConteoService service = new TipoConteoService(sessionID, Connection, Transaction);

                result = service.LoadTipoConteoCBO(idSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                // Placed in finally, so the connection opened above is closed after both a
                // successful and a failed load.
                DataServices.CloseConnection(Connection);
            }

            return result;
        }
        #endregion
    }
}
