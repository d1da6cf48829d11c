/*
 * Serves the EstadoService list query per session. The session is checked first, then a connection
 * is opened for this one call and a fresh EstadoService bound to it replaces the Service field.
 * The connection is closed in finally whether the query succeeds or fails.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Data;
using System.Data;

namespace Miratix.Kernel.General
{
    public class EstadoFacade : CatalogFacade<EstadoInfo, EstadoService>
    {
        public DataTable LoadList(Guid sessionID, int idPais)
        {
            this.ValidateSession(sessionID);
            DataTable table = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                this.Service = new EstadoService(sessionID, this.Connection);

                table = this.Service.LoadList(idPais);
                return table;
            }
            catch (Exception ex)
            {
                // If HandlException returns without throwing, execution falls through to the final
                // return with table still null.
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return table;
        }
        public EstadoFacade()
            : base(new EstadoService())
        {
        }

    }
}
