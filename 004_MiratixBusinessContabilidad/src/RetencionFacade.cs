/*
 * Returns the retention types for a company. It validates the session, opens a connection, builds
 * a RetencionService on that connection, delegates to it and closes the connection in finally. The
 * result is null if the call fails and HandlException returns.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Data;
using System.Data;

namespace Miratix.Business.Contabilidad
{
    public class RetencionFacade : CatalogFacade<RetencionInfo, RetencionService>
    {
        public DataTable LoadTipos(Guid sessionID, int idEmpresa)
        {
            this.ValidateSession(sessionID);
            DataTable dtDatosPrincipales = null;

            try
            {
                Connection = DataServices.OpenConnection();

                // Establece la variable que servirá de acceso a las operaciones del servicio de entidades
                this.Service = new RetencionService(sessionID, Connection);

                // The company id is passed unchanged to the service.
                dtDatosPrincipales = Service.LoadTipos(idEmpresa);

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

        public RetencionFacade()
            : base(new RetencionService())
        {
        }
    }
}
