/*
 * Returns the raw DataTable from TipoMotorService.LoadList, opening a connection for the call and
 * closing it in finally. The session is validated first. If HandlException does not throw, a
 * failure yields the empty DataTable created before the try.
 */
using System;

using System.Data;

using Miratix.Kernel.Business;
using Miratix.Data;


namespace Miratix.Business.Mantenimiento
{
    public class TipoMotorFacade : CatalogFacade<TipoMotorInfo, TipoMotorService>
    {
        public DataTable LoadList(Guid sessionID)
        {
            base.ValidateSession(sessionID);

            DataTable tipoMotor = new DataTable();

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new TipoMotorService(sessionID, Connection);

                tipoMotor = Service.LoadList();

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return tipoMotor;
        }

        public TipoMotorFacade()
            : base(new TipoMotorService())
        { }

    }
}
