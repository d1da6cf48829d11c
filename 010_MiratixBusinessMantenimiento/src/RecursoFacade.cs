using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;

namespace Miratix.Business.Mantenimiento
{
    /// <summary>
    /// Fachada de recurso.
    /// </summary>
    public class RecursoFacade : CatalogFacade<RecursoInfo, RecursoService>
    {
        #region Methods

        /// <summary>
        /// Buscar recursos filtrados.
        /// </summary>
        /// <param name="sessionID">Identificador de la sesión del usuario.</param>
        /// <param name="idBranch">Identificador de la empresa.</param>
        /// <param name="keyword">Palabra clave.</param>
        /// <param name="idServicioTipo">Identificador de la categoría de servicio.</param>
        public List<RecursoItem> BuscarRecursos(Guid sessionID, int idBranch, string keyword, int idServicioTipo)
        {
            this.ValidateSession(sessionID);
            // Stays null when the search fails and HandlException returns, so callers must check
            // for null.
            List<RecursoItem> info = null;

            try
            {
                Connection = DataServices.OpenConnection();
                // Uses a local service instance on a connection with no transaction, since nothing
                // is written.
                RecursoService eService = new RecursoService(sessionID, Connection);
                info = eService.BuscarRecursos(idBranch, keyword, idServicioTipo);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                // The connection is released even when the search throws.
                DataServices.CloseConnection(Connection);
            }
            return info;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="RecursoFacade"></see>.
        /// </summary>
        public RecursoFacade()
            : base(new RecursoService())
        { }

        #endregion
    }
}
