/*
 * Returns the business segment list for a company. It validates the session, opens a connection,
 * builds a SegmentoNegocioService on that connection, delegates to it and closes the connection in
 * a finally block. The result is null if the call fails and HandlException returns.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Kernel.Configuration;
using Miratix.Kernel.Search;
using System.Data;
using Miratix.Data;

namespace Miratix.Business.Contabilidad
{
    public class SegmentoNegocioFacade : CatalogFacade<SegmentoNegocioInfo, SegmentoNegocioService>
    {
        public DataTable LoadList(Guid sessionID, int idEmpresa)
        {
            this.ValidateSession(sessionID);
            DataTable dtDatosPrincipales = null;

            try
            {
                Connection = DataServices.OpenConnection();

                // Establece la variable que servirá de acceso a las operaciones del servicio de entidades
                this.Service = new SegmentoNegocioService(sessionID, Connection);

                dtDatosPrincipales = Service.LoadList(idEmpresa);

            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dtDatosPrincipales;
        }

        /// <summary>
        /// The base receives a service with an empty session. LoadList replaces it with a service
        /// bound to the caller's session and connection.
        /// </summary>
        public SegmentoNegocioFacade()
            : base(new SegmentoNegocioService())
        {
        }
    }
}
