/*
 * Returns one company's printers over a connection of its own. It validates the session, opens the
 * connection, reads the list through an ImpresoraService bound to it, and closes the connection in
 * finally, so the connection is released on both success and error.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.General
{
    public class ImpresoraFacade : CatalogFacade<ImpresoraInfo, ImpresoraService>
    {
        public DataTable LoadList(Guid sessionID, int idEmpresa)
        {
            this.ValidateSession(sessionID);
            DataTable table = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                this.Service = new ImpresoraService(sessionID, this.Connection);
                table = this.Service.LoadList(idEmpresa);
            }
            catch (Exception ex)
            {
                // If HandlException returns instead of throwing, the method returns null.
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return table;
        }


        public ImpresoraFacade()
            : base(new ImpresoraService())
        {
        }
    }
}
