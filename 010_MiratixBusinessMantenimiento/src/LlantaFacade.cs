using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;

namespace Miratix.Business.Mantenimiento
{
    /// <summary>
    /// Fachada de llanta.
    /// </summary>
    public class LlantaFacade : CatalogFacade<LlantaInfo, LlantaService>
    {
        #region Constructors

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="LlantaFacade"></see>.
        /// </summary>
        public LlantaFacade() : base(new LlantaService())
        {

        }

        #endregion

        #region Methods

        /// <summary>
        /// Busca llantas en función de los parámetros indicados.
        /// </summary>
        /// <param name="sessionID">ID de la sesión</param>
        /// <param name="idBranch">ID de la sucursal</param>
        /// <param name="keyword">Cadena de búsqueda</param>
        /// <param name="sinVehiculo">Indica si sólo se mostrarán registros sin vehículo</param>
        /// <returns>Listado de registros</returns>
        public List<LlantaItem> BuscarLlantas(Guid sessionID, int idBranch, string keyword, bool sinVehiculo)
        {
            this.ValidateSession(sessionID);

            // Stays null when the search fails and HandlException returns, so callers must handle
            // null.
            List<LlantaItem> info = null;

            try
            {
                Connection = DataServices.OpenConnection();

                // Read-only search: the service gets the connection but no transaction.
                LlantaService eService = new LlantaService(sessionID, Connection);

                info = eService.BuscarLlantas(idBranch, keyword, sinVehiculo);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return info;
        }

        #endregion
    }
}
