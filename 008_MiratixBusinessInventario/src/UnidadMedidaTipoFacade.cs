/*
 * Gives callers the unit-of-measure types and the units of one type. Both methods follow the same
 * steps: validate the session, open a connection, build a service on it, run one query, and close
 * the connection in finally. They differ on a handled error: LoadList starts from null and
 * LoadUnidadesMedida from an empty table, and that start value is what returns if HandlException
 * does not throw.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Data;

namespace Miratix.Business.Inventario
{
    public class UnidadMedidaTipoFacade : CatalogFacade<UnidadMedidaTipoInfo, UnidadMedidaTipoService>
    {

        #region Methods

        #region Public Methods
        public DataTable LoadList(Guid sessionID)
        {
            base.ValidateSession(sessionID);
            DataTable result = null;

            try
            {
                Connection = DataServices.OpenConnection();

                Service = new UnidadMedidaTipoService(sessionID, this.Connection);
                result = Service.LoadList();
            }
            catch (Exception ex)
            {
                base.HandlException(ex);

            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }

        public DataTable  LoadUnidadesMedida(Guid sessionID, Int32 idUnidadMedidaTipo)
        {
            base.ValidateSession(sessionID);
            DataTable result = new DataTable();

            try
            {
                Connection = DataServices.OpenConnection();

                Service = new UnidadMedidaTipoService(sessionID, this.Connection);
                result = Service.LoadUnidadesMedida(idUnidadMedidaTipo);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);

            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }


        /// <summary>
        /// The base facade gets a service with an empty session and no connection.
        /// </summary>
        public UnidadMedidaTipoFacade()
            : base(new UnidadMedidaTipoService()) { }

        #endregion
        #endregion
    }
}
