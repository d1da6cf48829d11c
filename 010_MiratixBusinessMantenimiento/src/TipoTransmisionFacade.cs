/*
 * Returns the TipoTransmision list for one idEmpresa as a DataTable. It validates the session
 * first, opens a connection for TipoTransmisionService and closes it in finally. On a failure that
 * HandlException does not rethrow, the caller gets the empty DataTable created before the try.
 */
using System;

using System.Data;

using Miratix.Kernel.Business;
using Miratix.Data;


namespace Miratix.Business.Mantenimiento
{
    public class TipoTransmisionFacade : CatalogFacade<TipoTransmisionInfo, TipoTransmisionService>
    {
        public DataTable LoadList(Guid sessionID, int idEmpresa)
        {
            base.ValidateSession(sessionID);

            DataTable tiposTransmision = new DataTable();

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new TipoTransmisionService(sessionID, Connection);

                tiposTransmision = Service.LoadList(idEmpresa);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return tiposTransmision;
        }

         public TipoTransmisionFacade()
            : base(new TipoTransmisionService())
        { }

    }
}
