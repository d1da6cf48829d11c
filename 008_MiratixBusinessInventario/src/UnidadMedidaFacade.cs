/*
 * Serves unit of measure lists through CatalogFacade: each method validates the session, opens a
 * connection, queries, hands any exception to HandlException and closes the connection in finally.
 * The two LoadList overloads go through a connection-bound UnidadMedidaService stored in the
 * Service field, while LoadListSelector runs a paged, filtered, sorted search with SearchManager.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;

namespace Miratix.Business.Inventario
{
    public class UnidadMedidaFacade : CatalogFacade<UnidadMedidaInfo, UnidadMedidaService>
    {
        public UnidadMedidaFacade() : base(new UnidadMedidaService()) { }

        public DataTable LoadList(Guid sessionID, int idUnidadMedidaTipo)
        {
            ValidateSession(sessionID);
            // Starts null, so a failure handled without a throw returns null rather than an empty
            // table.
            DataTable resultSet = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new UnidadMedidaService(sessionID, Connection);
                resultSet = Service.LoadList(idUnidadMedidaTipo);
            }
            catch (Exception exc)
            {
                HandlException(exc);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return resultSet;
        }

        public DataTable LoadList(Guid sessionID)
        {
            ValidateSession(sessionID);
            DataTable resultSet = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new UnidadMedidaService(sessionID, Connection);
                resultSet = Service.LoadList();
            }
            catch (Exception exc)
            {
                HandlException(exc);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return resultSet;
        }

        public DataTable LoadListSelector(Guid sessionID, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            ValidateSession(sessionID);
            DataTable resultSet = null;
            try
            {
                Connection = DataServices.OpenConnection();
                // SearchManager gets the facade's Transaction field; this method opens no
                // transaction itself.
                SearchManager manager = new SearchManager(sessionID, Connection, Transaction);
                var parameters = new SearchManager.SearchParameterCollection();
                // The selector always sends 0 as @IdUnidadMedidaTipo, whereas LoadList(sessionID,
                // idUnidadMedidaTipo) passes the caller's type id.
                parameters.Add("@IdUnidadMedidaTipo", DbType.Int32).Value = 0;
                // Search receives the function name, its fixed parameters, the branch id, the
                // caller's conditions and sort order, and the page number and size.
                resultSet = manager.Search("Inventory.fxUnidadesMedidaList",parameters, idBranch, conditions, sortOrder, page, pageSize);
            }
            catch (Exception exc)
            {
                HandlException(exc);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return resultSet;
        }
    }
}
