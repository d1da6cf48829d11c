/*
 * Manages price lists per branch. It lists the lists, lists the articles, services and clients
 * tied to a price list along with their counts, updates one article's or service's entry in a
 * list, and attaches clients to a list. Every method validates the session, opens a connection,
 * builds a ListaPreciosService on it and closes the connection in finally. Writes wrap their
 * single service call in a transaction that is committed on success, or rolled back with the
 * exception rethrown to the outer HandlException. Each Load method that takes a SearchRequest has
 * a GetTotal partner that takes a SearchConditionCollection.
 */
using System;
using System.Data;

using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Data;

namespace Miratix.Business.Ventas
{
    /// <summary>
    /// Catalog facade for ListaPreciosInfo. Only LoadList replaces the inherited Service member;
    /// the other methods use a local service.
    /// </summary>
    public class ListaPreciosFacade : CatalogFacade<ListaPreciosInfo, ListaPreciosService>
    {
        public ListaPreciosFacade() : base(new ListaPreciosService())
        {
        }

        /// <summary>
        /// Lists the price lists of a branch. Returns null if HandlException swallows a failure.
        /// </summary>
        public DataTable LoadList(Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);
            DataTable tabla = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ListaPreciosService(sessionID, Connection);
                tabla = Service.LoadList(idSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return tabla;
        }

        /// <summary>
        /// Returns the articles of one price list in a branch, filtered by the search request. Pair
        /// it with GetTotalArticulos, using the same ids and conditions, to get the matching count.
        /// </summary>
        public DataTable LoadArticulos(Guid sessionID, int idListaPrecios, int idSucursal, SearchRequest request)
        {
            ValidateSession(sessionID);
            DataTable tabla = null;
            try
            {
                Connection = DataServices.OpenConnection();
                ListaPreciosService service = new ListaPreciosService(sessionID, Connection);
                tabla = service.LoadArticulos(idListaPrecios, idSucursal, request);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return tabla;
        }

        /// <summary>
        /// The count is returned from inside the try block, and finally still closes the connection
        /// afterwards.
        /// </summary>
        public int GetTotalArticulos(Guid sessionID, int idListaPrecios, int idSucursal, SearchConditionCollection condiciones)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                ListaPreciosService service = new ListaPreciosService(sessionID, Connection);
                return service.GetTotalArticulos(idListaPrecios, idSucursal, condiciones);
            }
            catch (Exception ex)
            {
                HandlException(ex);
                // Reached only if HandlException does not throw, so callers get 0 both for an
                // empty match and for a failed count.
                return 0;
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Updates one article's entry in the price list inside a transaction, which is committed
        /// only if the service call returns normally.
        /// </summary>
        public void UpdateArticulo(Guid sessionID, int idListaPrecio, ArticuloListaPrecios articulo)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    ListaPreciosService service = new ListaPreciosService(sessionID, Connection, Transaction);
                    service.UpdateArticulo(idListaPrecio, articulo);
                    Transaction.Commit();
                }
                catch (Exception e)
                {
                    // Rolls back before rethrowing, so no partial change survives and the outer
                    // catch passes the error to HandlException.
                    Transaction.Rollback();
                    throw e;
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Same steps as LoadArticulos, for services. Returns null on a swallowed failure.
        /// </summary>
        public DataTable LoadServicios(Guid sessionID, int idListaPrecios, int idSucursal, SearchRequest request)
        {
            ValidateSession(sessionID);
            DataTable tabla = null;
            try
            {
                Connection = DataServices.OpenConnection();
                ListaPreciosService service = new ListaPreciosService(sessionID, Connection);
                tabla = service.LoadServicios(idListaPrecios, idSucursal, request);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return tabla;
        }

        /// <summary>
        /// Counts the services matched by the conditions. Returns 0 on a swallowed failure.
        /// </summary>
        public int GetTotalServicios(Guid sessionID, int idListaPrecios, int idSucursal, SearchConditionCollection condiciones)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                ListaPreciosService service = new ListaPreciosService(sessionID, Connection);
                return service.GetTotalServicios(idListaPrecios, idSucursal, condiciones);
            }
            catch (Exception ex)
            {
                HandlException(ex);
                return 0;
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Updates one service's entry in the price list inside a transaction, following the same
        /// steps as UpdateArticulo.
        /// </summary>
        public void UpdateServicio(Guid sessionID, int idListaPrecio, ServicioListaPrecios servicio)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    ListaPreciosService service = new ListaPreciosService(sessionID, Connection, Transaction);
                    service.UpdateServicio(idListaPrecio, servicio);
                    Transaction.Commit();
                }
                catch (Exception e)
                {
                    Transaction.Rollback();
                    throw e;
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }  

        /// <summary>
        /// Lists the clients for the price list, filtered by company, user and search request. The
        /// user id is forwarded, and the service decides how it limits the rows.
        /// </summary>
        public DataTable LoadClientes(Guid sessionID, int idListaPrecios, int idEmpresa, int idUsuario, Miratix.Kernel.Search.SearchRequest request)
        {
            ValidateSession(sessionID);
            DataTable tabla = null;
            try
            {
                Connection = DataServices.OpenConnection();
                ListaPreciosService service = new ListaPreciosService(sessionID, Connection);
                tabla = service.LoadClientes(idListaPrecios, idEmpresa, idUsuario, request);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return tabla;
        }

        /// <summary>
        /// Counts the set LoadClientes lists when given the same ids and conditions. Returns 0 on a
        /// swallowed failure.
        /// </summary>
        public int GetTotalClientes(Guid sessionID, int idListaPrecios, int idEmpresa, int idUsuario, Miratix.Kernel.Search.SearchConditionCollection condiciones)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                ListaPreciosService service = new ListaPreciosService(sessionID, Connection);
                return service.GetTotalClientes(idListaPrecios,idEmpresa, idUsuario, condiciones);
            }
            catch (Exception ex)
            {
                HandlException(ex);
                return 0;
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Attaches a client to the price list inside a transaction. How a repeated add is handled
        /// is left to ListaPreciosService.
        /// </summary>
        public void AddCliente(Guid sessionID, int idListaPrecios, int idCliente)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    ListaPreciosService service = new ListaPreciosService(sessionID, Connection, Transaction);
                    service.AddCliente(idListaPrecios, idCliente);
                    Transaction.Commit();
                }
                catch (Exception e)
                {
                    Transaction.Rollback();
                    throw e;
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }
    }
}
