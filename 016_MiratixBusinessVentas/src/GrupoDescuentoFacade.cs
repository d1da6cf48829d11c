/*
 * Manages discount groups per branch. It lists groups, lists the articles, services and clients of
 * a group along with their counts, updates a group's entry for an article or a service, and adds
 * clients to a group. Each method validates the session, opens a connection, builds a
 * GrupoDescuentoService on it and closes the connection in finally. Writes run inside a
 * transaction committed after the single service call; on failure it is rolled back and the
 * exception is rethrown to the outer HandlException. Each Load method that takes a SearchRequest
 * has a GetTotal partner that takes a SearchConditionCollection, giving a listing and its count.
 */
using System;
using System.Data;

using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Data;

namespace Miratix.Business.Ventas
{
    /// <summary>
    /// Catalog facade for GrupoDescuentoInfo. Only LoadList replaces the inherited Service member;
    /// the other methods here use a local service.
    /// </summary>
    public class GrupoDescuentoFacade : CatalogFacade<GrupoDescuentoInfo, GrupoDescuentoService>
    {
        public GrupoDescuentoFacade()
            : base(new GrupoDescuentoService())
        {
        }

        /// <summary>
        /// Lists the discount groups of a branch. Returns null if HandlException swallows a
        /// failure.
        /// </summary>
        public DataTable LoadList(Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);
            DataTable tabla = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new GrupoDescuentoService(sessionID, Connection);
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
        /// Returns the articles of one group in a branch, filtered by the search request.
        /// GetTotalArticulos, given the same ids and conditions, counts the same set.
        /// </summary>
        public DataTable LoadArticulos(Guid sessionID, int idGrupoDescuentos, int idSucursal, SearchRequest request)
        {
            ValidateSession(sessionID);
            DataTable tabla = null;
            try
            {
                Connection = DataServices.OpenConnection();
                GrupoDescuentoService service = new GrupoDescuentoService(sessionID, Connection);
                tabla = service.LoadArticulos(idGrupoDescuentos, idSucursal, request);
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
        /// Returns the service's count directly from inside the try block; the finally block still
        /// closes the connection after the value is computed.
        /// </summary>
        public int GetTotalArticulos(Guid sessionID, int idGrupoDescuentos, int idSucursal, SearchConditionCollection condiciones)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                GrupoDescuentoService service = new GrupoDescuentoService(sessionID, Connection);
                return service.GetTotalArticulos(idGrupoDescuentos, idSucursal, condiciones);
            }
            catch (Exception ex)
            {
                HandlException(ex);
                // Reached only if HandlException returns instead of throwing, so a 0 here can mean
                // either no matching articles or a failed count.
                return 0;
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Writes one article's entry for the group inside a transaction. The commit happens only
        /// if UpdateArticulo returns normally.
        /// </summary>
        public void UpdateArticulo(Guid sessionID, int idGrupoDescuentos, ArticuloGrupoDescuentos articulo)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    GrupoDescuentoService service = new GrupoDescuentoService(sessionID, Connection, Transaction);
                    service.UpdateArticulo(idGrupoDescuentos, articulo);
                    Transaction.Commit();
                }
                catch (Exception e)
                {
                    // Rolls back first, then rethrows, so the outer catch handles the error
                    // through HandlException.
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
        /// Same steps as LoadArticulos, but for services instead of articles. Returns null on a
        /// swallowed failure.
        /// </summary>
        public DataTable LoadServicios(Guid sessionID, int idGrupoDescuentos, int idSucursal, SearchRequest request)
        {
            ValidateSession(sessionID);
            DataTable tabla = null;
            try
            {
                Connection = DataServices.OpenConnection();
                GrupoDescuentoService service = new GrupoDescuentoService(sessionID, Connection);
                tabla = service.LoadServicios(idGrupoDescuentos, idSucursal, request);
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
        /// Counts the services matched by the conditions. Returns 0 on a swallowed failure, as
        /// GetTotalArticulos does.
        /// </summary>
        public int GetTotalServicios(Guid sessionID, int idGrupoDescuentos, int idSucursal, SearchConditionCollection condiciones)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                GrupoDescuentoService service = new GrupoDescuentoService(sessionID, Connection);
                return service.GetTotalServicios(idGrupoDescuentos, idSucursal, condiciones);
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
        /// Updates one service's entry in the group inside a transaction, following the same steps
        /// as UpdateArticulo.
        /// </summary>
        public void UpdateServicio(Guid sessionID, int idGrupoDescuentos, ServicioGrupoDescuentos servicio)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    GrupoDescuentoService service = new GrupoDescuentoService(sessionID, Connection, Transaction);
                    service.UpdateServicio(idGrupoDescuentos, servicio);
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
        /// Lists clients for the group, filtered by company, user and search request. The user id
        /// is passed through, and GrupoDescuentoService decides how it limits the rows.
        /// </summary>
        public DataTable LoadClientes(Guid sessionID, int idGrupoDescuentos, int idEmpresa, int idUsuario, Miratix.Kernel.Search.SearchRequest request)
        {
            ValidateSession(sessionID);
            DataTable tabla = null;
            try
            {
                Connection = DataServices.OpenConnection();
                GrupoDescuentoService service = new GrupoDescuentoService(sessionID, Connection);
                tabla = service.LoadClientes(idGrupoDescuentos, idEmpresa, idUsuario, request);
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
        /// Counts the same set LoadClientes lists when given matching ids and conditions. Returns 0
        /// on a swallowed failure.
        /// </summary>
        public int GetTotalClientes(Guid sessionID, int idGrupoDescuentos, int idEmpresa, int idUsuario, Miratix.Kernel.Search.SearchConditionCollection condiciones)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                GrupoDescuentoService service = new GrupoDescuentoService(sessionID, Connection);
                return service.GetTotalClientes(idGrupoDescuentos, idEmpresa, idUsuario, condiciones);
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
        /// Adds a client to the group inside a transaction. How a client that is already in the
        /// group is treated is left to GrupoDescuentoService.
        /// </summary>
        public void AddCliente(Guid sessionID, int idGrupoDescuentos, int idCliente)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    GrupoDescuentoService service = new GrupoDescuentoService(sessionID, Connection, Transaction);
                    service.AddCliente(idGrupoDescuentos, idCliente);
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
