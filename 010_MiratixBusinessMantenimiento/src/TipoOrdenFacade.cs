/*
 * Loads every order type, with no filter, into a DataTable under a validated session, besides the
 * inherited catalog operations.
 */
using Miratix.Kernel.Business;
using System.Data;

namespace Miratix.Business.Mantenimiento
{
    public class TipoOrdenFacade : CatalogFacade<TipoOrdenInfo, TipoOrdenService>
    {
        #region Methods

        public DataTable LoadList(System.Guid sessionID)
        {
            ValidateSession(sessionID);

            DataTable table = new DataTable();
            // The empty DataTable created above is what the caller gets if HandlException returns
            // without throwing. The shared Connection and Service properties are replaced on each
            // call, and the connection is closed in finally.
            try
            {
                Connection = Data.DataServices.OpenConnection();
                Service = new TipoOrdenService(sessionID, Connection);
                table = Service.LoadList();
            }
            catch (System.Exception e)
            {
                HandlException(e);
            }
            finally
            {
                Data.DataServices.CloseConnection(Connection);
            }
            return table;
        }

        #endregion

        #region Constructors

        public TipoOrdenFacade()
            : base(new TipoOrdenService())
        {

        }

        #endregion
    }
}
