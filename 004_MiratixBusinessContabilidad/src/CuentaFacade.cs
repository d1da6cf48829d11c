/*
 * Serves account lists and account-type lookups to callers by session. Each public method
 * validates the session, opens a connection and builds a CuentaService bound to that session and
 * connection. It then delegates the query and closes the connection in a finally block. Exceptions
 * go to HandlException, and Service and Connection are overwritten on every call.
 */
using System;

using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class CuentaFacade : HierarchyFacade<CuentaInfo, CuentaService>
    {
        #region Business Methods

        public System.Data.DataTable LoadList(Guid sessionID, int idEmpresa)
        {
            ValidateSession(sessionID);

            System.Data.DataTable result = null;

            try
            {
                Connection = DataServices.OpenConnection();
                // The service is rebuilt on each call so that it carries this call's session and
                // the connection just opened, not the parameterless instance given to the base
                // constructor.
                Service = new CuentaService(sessionID, Connection);

                result = Service.LoadList(idEmpresa);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                // This runs even when opening or querying fails, so the connection is released on
                // every path.
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        #endregion

        #region Constructors

        public CuentaFacade() : base(new CuentaService()) { }

        #endregion

        #region CombosBox datatable methods

        public System.Data.DataTable CargarTipos(Guid sessionID, int idEmpresa)
        {
            ValidateSession(sessionID);

            System.Data.DataTable result = new System.Data.DataTable();

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new CuentaService(sessionID, Connection);

                result = Service.CargarTipos(idEmpresa);
            }
            catch (Exception e)
            {
                // If HandlException returns instead of throwing, the caller gets the empty table
                // created above; LoadList would give null in the same case.
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }
        #endregion
    }
}
