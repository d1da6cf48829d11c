/*
 * Returns the list of languages over a connection opened just for the call. It validates the
 * session, opens the connection, builds an IdiomaService on it and reads the list. The connection
 * is closed in finally whatever the outcome.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.General
{
    public class IdiomaFacade : CatalogFacade<IdiomaInfo, IdiomaService>
    {
        public DataTable LoadList(Guid sessionID)
        {
            this.ValidateSession(sessionID);
            DataTable table = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                this.Service = new IdiomaService(sessionID, this.Connection);
                table = this.Service.LoadList();
            }
            catch (Exception ex)
            {
                // Errors are passed to HandlException. If that returns instead of throwing, table
                // is still null and null is returned.
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return table;
        }


        public IdiomaFacade()
            : base(new IdiomaService())
        {
        }
    }
}
