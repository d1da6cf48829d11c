/*
 * Exposes form-container (ContenedorInfo) reads to session-holding callers. It validates the
 * session, opens a connection, delegates to a ContenedorService bound to that connection, and
 * closes the connection in a finally block.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;
using System.Collections.Generic;

namespace Miratix.Kernel.BPM
{
    public class ContenedorFacade : HierarchyFacade<ContenedorInfo, ContenedorService>
    {
        public ContenedorFacade() : base(new ContenedorService())
        {
        }

        /// <summary>
        /// Returns the containers of form idFormulario that sit under parent idPadre, or null if
        /// the service call does not return.
        /// </summary>
        public List<ContenedorInfo> LoadFormContainers(Guid sessionID, int idFormulario, int idPadre)
        {
            this.ValidateSession(sessionID);

            List<ContenedorInfo> result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();
                ContenedorService service = new ContenedorService(sessionID, this.Connection);
                result = service.LoadFormContainers(idFormulario, idPadre);

            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }
    }
}
