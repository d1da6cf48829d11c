/*
 * Builds a combo-box DataTable of voucher types for one branch. The session is validated before
 * the try block. A ValeTipoService is then run on a newly opened connection, failures go to
 * HandlException, and the finally block closes the connection.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Distribucion
{    
    public class ValeTipoFacade : CatalogFacade<ValeTipoInfo, ValeTipoService>
    {
        #region Constructors

        public ValeTipoFacade() : base(new ValeTipoService()) { }
        #endregion

        #region Metodos

        public DataTable LoadValeTipoCBO(Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);

            DataTable result = null;

            try
            {
                Connection = DataServices.OpenConnection();

                ValeTipoService service = new ValeTipoService(sessionID, Connection, Transaction);

                // If this throws and HandlException returns, result keeps its null value and that
                // null is what the caller receives.
                result = service.LoadValeTipoCBO(idSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                // Runs whether or not the load failed, so the connection opened above is never
                // left open by this method.
                DataServices.CloseConnection(Connection);
            }

            return result;
        }
        #endregion
    }
}
