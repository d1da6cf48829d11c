/*
 * Runs MunicipioService.LoadList for one IdEstado under a validated session, on a connection
 * opened just for the call and closed in finally. The Service field is replaced by a service bound
 * to that connection.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Data;
using System.Data;

namespace Miratix.Kernel.General
{
    public class MunicipioFacade : CatalogFacade<MunicipioInfo, MunicipioService>
    {
        public DataTable LoadList(Guid sessionID, int idEstado)
        {
            this.ValidateSession(sessionID);
            DataTable table = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                this.Service = new MunicipioService(sessionID, this.Connection);

                table = this.Service.LoadList(idEstado);
                return table;
            }
            catch (Exception ex)
            {
                // When HandlException does not throw, the method returns null.
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return table;
        }
        public MunicipioFacade()
            : base(new MunicipioService())
        {
        }

    }
}
