/*
 * Exposes the location-type list: it validates the session, opens a connection, creates the
 * service bound to it, and closes the connection in finally whether or not the call failed. If
 * HandlException returns without throwing, the empty table created first is returned.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Data;

namespace Miratix.Business.Inventario
{
    public class TipoUbicacionFacade : CatalogFacade<TipoUbicacionInfo, TipoUbicacionService>
    {

        #region Methods

        #region Public Methods
        public DataTable LoadList(Guid sessionID)
        {
            base.ValidateSession(sessionID);
            DataTable result = new DataTable();

            try
            {
                Connection = DataServices.OpenConnection();

                Service = new TipoUbicacionService(sessionID, this.Connection);
                result = Service.LoadList();
            }
            catch (Exception ex)
            {
                base.HandlException(ex);

            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }

        public TipoUbicacionFacade()
            : base(new TipoUbicacionService()) { }

        #endregion
        #endregion
    }
}
