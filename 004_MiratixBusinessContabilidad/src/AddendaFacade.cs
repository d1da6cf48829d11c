using Miratix.Kernel.Business;
using Miratix.Data;
using System;
using System.Data;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Represents the remote with business description information for "AddendaInfo" Entities.
    /// </summary>
    public class AddendaFacade : CatalogFacade<AddendaInfo, AddendaService>
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public AddendaFacade() : base(new AddendaService()) { }

        /// <summary>
        /// Recupera la lista de las addendas
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="IdEmpresa"></param>
        /// <returns></returns>
        public DataTable AddendaList(Guid sessionID, int IdEmpresa) {
            ValidateSession(sessionID);
            // Starts with an empty table, so the caller gets an empty one instead of null when
            // loading fails and HandlException does not rethrow.
            DataTable tabla = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new AddendaService(sessionID, Connection);
                tabla = Service.AddendaList(IdEmpresa);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return tabla;
        }

    }	
}
