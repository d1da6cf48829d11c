using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;


namespace Miratix.Business.Credito
{
    /// <summary>
    /// Facade para el manejo de la lógica de negocios de los Tipos de Cobros 
    /// </summary>
    public class CobroTipoFacade : CatalogFacade<CobroTipoInfo, CobroTipoService>
    {
        /// <summary>
        /// Metodo para obtener la lista de los Tipos de Cobro
        /// </summary>
        /// <param name="sessionID">Identificaror de la session</param>
        /// <returns>Tabla con la información de los Tipos de Cobro </returns>
        public DataTable LoadList(Guid sessionID, int idSucursal, bool Todos)
        {
            // The session is checked before a connection is opened, so an invalid session never
            // reaches the database.
            ValidateSession(sessionID);

            // This stays null if loading fails and HandlException returns without throwing, so
            // callers must allow for a null table.
            DataTable dt = null;
            try
            {
                // Se abre la connection
                Connection = DataServices.OpenConnection();

                CobroTipoService cobroTipoService = new CobroTipoService(sessionID, Connection);
                dt = cobroTipoService.LoadList(idSucursal, Todos);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                // Se cierra la connection
                DataServices.CloseConnection(Connection);
            }

            return dt;
        }

        /// <summary>
        /// The base receives a service with an empty session id and no connection.
        /// </summary>
        public CobroTipoFacade()
            : base(new CobroTipoService())
        {
        }
    }
}
