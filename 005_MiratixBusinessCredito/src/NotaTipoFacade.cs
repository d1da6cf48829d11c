/*
 * Catalog facade for note types with two per-branch DataTable queries: the note types of a branch,
 * and the concepts of one note type. Both follow the same sequence: validate the session, open a
 * connection, bind a new NotaTipoService to it, run the query and close the connection in finally.
 */
using Miratix.Kernel.Business;
using Miratix.Data;
using System;
using System.Data;

using Miratix.Kernel.Security;
using Miratix.Business.Contabilidad;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Implementación del Facades sobre NotaTipo
    /// </summary>
    public class NotaTipoFacade : CatalogFacade<NotaTipoInfo, NotaTipoService>
    {
        public NotaTipoFacade()
            : base(new NotaTipoService())
        {
        }

        public DataTable LoadList(Guid sessionID, int idSucursal) 
        {
            base.ValidateSession(sessionID);
            DataTable dt = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                // The service is rebuilt on each call because it is bound to the connection opened
                // here, which the finally block closes.
                Service = new NotaTipoService(sessionID, this.Connection);
                dt = Service.LoadList(idSucursal);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally 
            {
                DataServices.CloseConnection(this.Connection);
            }
            return dt;
        }

        /// <summary>
        /// idNotaTipo narrows the concept list to one note type. Like LoadList, this method returns
        /// null when the query fails and HandlException does not rethrow.
        /// </summary>
        public DataTable LoadConceptosList(Guid sessionID, int idSucursal, int idNotaTipo) 
        {
            base.ValidateSession(sessionID);
            DataTable dt = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                Service = new NotaTipoService(sessionID, this.Connection);
                dt = Service.LoadConceptosList(idSucursal, idNotaTipo);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return dt;
        }


    }
}
