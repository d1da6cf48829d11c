/*
 * Session-checked entry points for purchase zones: listing by branch, keyword search, user access
 * grants and checks, cost restrictions and paged search. Each call validates the session, opens
 * its own connection and closes it in finally. AddUser and RemoveUser wrap their write in a
 * transaction that is committed on success and rolled back on error, while the read methods start
 * none. Errors go to HandlException; if it returns, the method yields null, false or 0.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;

namespace Miratix.Business.Compras
{
	public class ZonaCompraFacade : CatalogFacade<ZonaCompraInfo, ZonaCompraService>
    {
        public ZonaCompraFacade() : base (new ZonaCompraService())
        {
        }

        /// <summary>
        /// Lists the zones of one branch through a local service with no transaction. It returns
        /// null if loading fails and HandlException returns.
        /// </summary>
        public DataTable LoadList(Guid sessionID, int idSucursal)
        {
            base.ValidateSession(sessionID);

            DataTable dt = null;

            try
            {
                base.Connection = DataServices.OpenConnection();

                ZonaCompraService service = new ZonaCompraService(sessionID, Connection);

                dt = service.LoadList(idSucursal);
            }
            catch(Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dt;
        }

        /// <summary>
        /// Grants a user access to a zone inside a transaction on a fresh connection.
        /// </summary>
        public void AddUser(Guid sessionID, int idUser, int idZonaCompra)
        {
            base.ValidateSession(sessionID);

            try
            {
                // Clears the inherited Transaction first, so the catch rolls back only a
                // transaction begun by this call. Without this, a failed OpenConnection would find
                // one left over from an earlier call.
                base.Transaction = null;
                base.Connection = DataServices.OpenConnection();
                // Begun on the connection just opened; the service receives both, so its writes
                // join this transaction.
                base.Transaction = Connection.BeginTransaction();

                ZonaCompraService service = new ZonaCompraService(sessionID, Connection, Transaction);
                service.AddUser(idUser, idZonaCompra);

                // Commit is the last step in the try, so any earlier failure skips it and falls
                // through to the rollback.
                base.Transaction.Commit();
            }
            catch (Exception ex)
            {
                // Rollback runs before HandlException so a failed add leaves no partial rows; if
                // OpenConnection itself threw, no transaction was started for this call.
                if (base.Transaction != null)
                    base.Transaction.Rollback();
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Loads the access entries recorded for one zone, reading without a transaction.
        /// </summary>
        public DataTable LoadZonasCompraAccess(Guid sessionID, int idZonaCompra)
        {
            base.ValidateSession(sessionID);

            DataTable dt = null;

            try
            {
                base.Connection = DataServices.OpenConnection();

                ZonaCompraService service = new ZonaCompraService(sessionID, Connection);

                dt = service.LoadZonasCompraAccess(idZonaCompra);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dt;
        }

        /// <summary>
        /// Removes one access entry by its own id rather than by the user and zone pair that
        /// AddUser takes. It follows the same transaction pattern as AddUser.
        /// </summary>
        public void RemoveUser(Guid sessionID, int idZonaCompraAcceso)
        {
            base.ValidateSession(sessionID);

            try
            {
                // Reset for the same reason as in AddUser, so the rollback below touches only this
                // call's transaction.
                base.Transaction = null;
                base.Connection = DataServices.OpenConnection();
                base.Transaction = Connection.BeginTransaction();

                ZonaCompraService service = new ZonaCompraService(sessionID, Connection, Transaction);
                service.RemoveUser(idZonaCompraAcceso);
                
                base.Transaction.Commit();
            }
            catch (Exception ex)
            {
                if (base.Transaction != null)
                    base.Transaction.Rollback();
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        public DataTable SearchZonaCompra(Guid sessionID, int idSucursal, string keyword, int idUsuario)
        {
            base.ValidateSession(sessionID);

            DataTable dt = null;

            try
            {
                base.Connection = DataServices.OpenConnection();

                ZonaCompraService service = new ZonaCompraService(sessionID, Connection);

                // A null keyword is sent as an empty string, so the service never receives null.
                dt = service.SearchZonaCompra(idSucursal, keyword ?? "", idUsuario);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dt;
        }

        /// <summary>
        /// Loads the cost-restriction rows with no filter argument; only the session is checked.
        /// </summary>
        public DataTable LoadRestriccionesCostos(Guid sessionID)
        {
            base.ValidateSession(sessionID);

            DataTable dt = null;

            try
            {
                base.Connection = DataServices.OpenConnection();

                ZonaCompraService service = new ZonaCompraService(sessionID, Connection);

                dt = service.LoadRestriccionesCostos();
            }
            catch(Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dt;
        }

        /// <summary>
        /// Branch-scoped paged count. Like Search2, it overwrites the inherited Service with one
        /// bound to this connection and to the inherited Transaction as it stands.
        /// </summary>
        public int GetTotalRecords2(Guid sessionID, int idBranch, SearchConditionCollection conditions)
        {
            ValidateSession(sessionID);

            int totalRecords = 0;

            try
            {
                base.Connection = DataServices.OpenConnection();

                Service = new ZonaCompraService(sessionID, Connection, Transaction);

                totalRecords = Service.GetTotalRecords2(idBranch, conditions);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            // Stays 0 when counting fails and HandlException returns.
            return totalRecords;
        }

        /// <summary>
        /// Paged search within a branch. Pass the same idBranch and conditions as to
        /// GetTotalRecords2 so the totals and pages agree.
        /// </summary>
        public DataTable Search2(Guid sessionID, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            ValidateSession(sessionID);

            DataTable dt = null;

            try
            {
                base.Connection = DataServices.OpenConnection();

                Service = new ZonaCompraService(sessionID, Connection, Transaction);

                dt = Service.Search2(idBranch, conditions, sortOrder, page, pageSize);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dt;
        }

        /// <summary>
        /// Returns the service answer from inside the try, and the finally still closes the
        /// connection before the value reaches the caller.
        /// </summary>
        public bool HasAccessZonaCompra(Guid sessionID, int idUsuario, int idZonaCompra)
        {
            ValidateSession(sessionID);
            
            try
            {
                base.Connection = DataServices.OpenConnection();

                ZonaCompraService service = new ZonaCompraService(sessionID, Connection);

                // The service takes the zone id first and the user id second, the reverse of this
                // method's parameter order.
                return service.HasAccessZonaCompra(idZonaCompra, idUsuario);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            // Reached only when the check failed and HandlException returned, so an error reads as
            // no access.
            return false;
        }
    }
}
