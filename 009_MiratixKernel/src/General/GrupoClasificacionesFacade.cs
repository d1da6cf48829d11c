/*
 * Adds an entity-list lookup to the classification group catalog facade. It follows the usual
 * order: validate session, open connection, query through a session-bound service, close the
 * connection.
 */
namespace Miratix.Kernel.General
{
    #region Using Directives

    using System;
    using System.Data;

    using Miratix.Data;

    using Miratix.Kernel.Business;

    #endregion

    public class GrupoClasificacionesFacade : CatalogFacade<GrupoClasificacionesInfo, GrupoClasificacionesService>
    {
        #region Constructor's
        public GrupoClasificacionesFacade()
            : base(new GrupoClasificacionesService())
        {
        }

        #endregion

        public DataTable LoadEntidades(Guid sessionID)
        {
            this.ValidateSession(sessionID);

            DataTable entidades = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                // Unlike the other facades, this replaces the inherited Service field instead of
                // using a local, so the facade keeps a service bound to this connection.
                this.Service = new GrupoClasificacionesService(sessionID, this.Connection);

                entidades = this.Service.LoadEntidades();
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                // Runs on both success and failure. The Service assigned above still refers to
                // this connection after it is closed.
                DataServices.CloseConnection(this.Connection);
            }

            return entidades;
        }
    }
}
