/*
 * Exposes PaisService.LoadList per session. The session is validated, a connection is opened for
 * this call and a new PaisService is bound to it as Service, and the connection is closed in
 * finally.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Data;
using System.Data;

namespace Miratix.Kernel.General
{
    public class PaisFacade : CatalogFacade<PaisInfo, PaisService>
    {
        public DataTable LoadList(Guid sessionID)
        {
            this.ValidateSession(sessionID);
            DataTable table = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                this.Service = new PaisService(sessionID,this.Connection);

                table = this.Service.LoadList();
                return table;
            }
            catch (Exception ex)
            {
                // Falls through to return null if HandlException returns.
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return table;
        }
        public PaisFacade()
            : base(new PaisService())
        {
        }

    }
}
