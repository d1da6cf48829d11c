/*
 * Exposes dashboard operations for a session. Each method validates the session, opens a
 * connection through DataServices, builds a DashboardService bound to that connection and the
 * facade's Transaction, and delegates the work to it. The connection is closed in a finally block,
 * and each call reassigns the shared Connection member. Reads run without beginning a transaction.
 * The access update and the two graph changes begin a transaction, commit on success, and roll
 * back and rethrow on failure. Errors from either path end in HandlException.
 */
using System;
using System.Collections.Generic;

using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Analytic
{
    public class DashboardFacade : CatalogFacade<DashboardInfo, DashboardService>
    {
        public DashboardFacade() : base(new DashboardService()) { }

        /// <summary>
        /// Returns the dashboards for idUsuario. The result stays null if the load throws and
        /// HandlException returns.
        /// </summary>
        public List<DashboardInfo> LoadDashboardByUsuario(Guid sessionID, int idUsuario)
        {
            this.ValidateSession(sessionID);
            List<DashboardInfo> result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                // No transaction is begun here, so the service receives whatever the facade's
                // Transaction member already holds.
                DashboardService service = new DashboardService(sessionID, this.Connection, Transaction);
                result = service.LoadDashboardByUsuario(idUsuario);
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

        /// <summary>
        /// Sets the user's access flag for one dashboard inside its own transaction.
        /// </summary>
        public void UpdateUsuarioDashboard(Guid sessionID, int idUsuario, int idDashboard, bool acceso)
        {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();

                try
                {
                    this.Transaction = this.Connection.BeginTransaction();
                    DashboardService service = new DashboardService(sessionID, this.Connection, Transaction);
                    service.UpdateUsuarioDashboard(idUsuario, idDashboard, acceso);

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The rollback runs before the rethrow so nothing is left half-written. The
                    // outer catch then passes the error to HandlException, and finally closes the
                    // connection.
                    Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
        }

        public void DeleteDashboardGraph(Guid sessionID, DashboardGraphInfo dashboardGraph)
        {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();

                try
                {
                    this.Transaction = this.Connection.BeginTransaction();
                    DashboardService service = new DashboardService(sessionID, this.Connection, Transaction);
                    service.DeleteDashboardGraph(dashboardGraph);

                    // ClearCache runs inside the same try block, so if it throws, the delete is
                    // rolled back as well.
                    service.ClearCache(dashboardGraph.IdDashboard);

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
        }

        public DashboardGraphInfo UpdateDashboardGraph(Guid sessionID, DashboardGraphInfo info)
        {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();

                try
                {
                    this.Transaction = this.Connection.BeginTransaction();
                    DashboardService service = new DashboardService(sessionID, this.Connection, Transaction);

                    // The service's returned object replaces info. That returned object supplies
                    // the IdDashboard passed to ClearCache, and it is also the value this method
                    // returns.
                    info = service.UpdateDashboardGraph(info);
                    service.ClearCache(info.IdDashboard);

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return info;
        }
    }
}
