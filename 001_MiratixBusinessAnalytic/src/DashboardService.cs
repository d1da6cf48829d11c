/*
 * Manages dashboards and the graphs placed on them through the Analytic database objects, on top
 * of the inherited CatalogService behaviour. GetDetail fills a dashboard from its base record and
 * then loads its graph placements, and each placement pulls its graph through GraphService. Update
 * saves the dashboard row and grants the current user access when the dashboard is new. It then
 * applies each placement by its State, reloads the placements and clears the cached entry. Every
 * function and procedure runs on the Connection and Transaction given to the constructor, and the
 * helper services created along the way share them.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Analytic
{
    public class DashboardService : CatalogService<DashboardInfo>
    {
        #region UserDashboard Methods

        /// <summary>
        /// Returns the dashboards that fxDashboardsByUsuario lists for the user, in row order, each
        /// filled through the inherited GetDetailFromCache. When the function returns no rows, the
        /// result is an empty list, not null.
        /// </summary>
        public List<DashboardInfo> LoadDashboardByUsuario(int idUsuario)
        {
            try
            {
                List<DashboardInfo> lDashboards = new List<DashboardInfo>();

                FunctionSQL fnDashBoardByUsuario = new FunctionSQL("Analytic", "fxDashboardsByUsuario", Connection, Transaction);
                fnDashBoardByUsuario.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                DataTable dt = fnDashBoardByUsuario.GetTable();
                foreach (DataRow dr in dt.Rows)
                {
                    int idDashboard = (int)dr["IdDashboard"];
                    // A fresh service is made for each row and shares this session, connection and
                    // transaction, so the detail reads run inside the same transaction as the
                    // lookup.
                    DashboardService dashboardService = new DashboardService(SessionID, Connection, Transaction);

                    DashboardInfo dashboardInfo = dashboardService.GetDetailFromCache(idDashboard);
                    lDashboards.Add(dashboardInfo);
                }

                return lDashboards;
            }
            catch (BusinessException bex)
            {
                // Business exceptions pass up unchanged, and any other failure is wrapped with a
                // message. The other methods here follow the same pattern.
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los tableros de control", ex);
            }
        }

        /// <summary>
        /// Writes the access flag for one user and dashboard pair through UsuariosDashboardsUPD.
        /// Update calls it with true for the creator of a new dashboard.
        /// </summary>
        public void UpdateUsuarioDashboard(int idUsuario, int idDashboard, bool acceso)
        {
            try
            {
                StoredProcedure spUsuariosDashboardUpd = new StoredProcedure("Analytic", "UsuariosDashboardsUPD", Connection, Transaction);
                spUsuariosDashboardUpd.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                spUsuariosDashboardUpd.Parameters.Add("@IdDashboard", DbType.Int32).Value = idDashboard;
                spUsuariosDashboardUpd.Parameters.Add("@Acceso", DbType.Boolean).Value = acceso;
                spUsuariosDashboardUpd.Execute();
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new Exception("Error al marcar el acceso al tablero", ex);
            }
        }

        #endregion

        #region DashboardGraph

        /// <summary>
        /// Actualiza la gráfica del dashboard.
        /// </summary>
        public DashboardGraphInfo UpdateDashboardGraph(DashboardGraphInfo info)
        {
            try
            {
                StoredProcedure spUpdate = new StoredProcedure("Analytic", "DashboardsGraphsUPD", Connection, Transaction);
                // The placement id is sent in and read back out. After Execute, the output value
                // replaces info.ID on the same object that is returned, so callers holding info
                // also see the new id.
                spUpdate.Parameters.Add("@IdDashboardGraph", DbType.Int32, ParameterDirection.InputOutput).Value = info.ID;
                spUpdate.Parameters.Add("@IdDashboard", DbType.Int32).Value = info.IdDashboard;
                spUpdate.Parameters.Add("@IdGraph", DbType.Int32).Value = info.IdGraph;
                spUpdate.Parameters.Add("@X", DbType.Decimal).Value = info.X;
                spUpdate.Parameters.Add("@Y", DbType.Decimal).Value = info.Y;
                spUpdate.Parameters.Add("@Width", DbType.Decimal).Value = info.Width;
                spUpdate.Parameters.Add("@Height", DbType.Decimal).Value = info.Height;
                spUpdate.Execute();
                info.ID = (int)spUpdate.Parameters["@IdDashboardGraph"].Value;
                return info;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new Exception("Error al guardar la información", ex);
            }
        }

        /// <summary>
        /// Carga las gráficas del dashboard.
        /// </summary>
        public List<DashboardGraphInfo> LoadDashboardGraphs(int idDashboard)
        {
            try
            {
                FunctionSQL fnDashboardGraphs = new FunctionSQL("Analytic", "fxDashboardsGraphs", Connection, Transaction);

                fnDashboardGraphs.Parameters.Add("@IdDashboard", DbType.Int32).Value = idDashboard;
                DataTable dt = fnDashboardGraphs.GetTable();

                List<DashboardGraphInfo> lGraphs = new List<DashboardGraphInfo>();
                foreach (DataRow dr in dt.Rows)
                {
                    // Each column is cast directly, so a null id, X, Y, Width or Height would
                    // throw here, and the error is wrapped as a BusinessException below.
                    DashboardGraphInfo info = new DashboardGraphInfo();
                    info.ID = (int)dr["IdDashboardGraph"];
                    info.IdDashboard = (int)dr["IdDashboard"];
                    info.IdGraph = (int)dr["IdGraph"];
                    info.X = (decimal)dr["X"];
                    info.Y = (decimal)dr["Y"];
                    info.Width = (decimal)dr["Width"];
                    info.Height = (decimal)dr["Height"];
                    // The placed graph comes from GraphService, whose GetDetail also loads the
                    // graph's measures, its parameters and today's stored result for the parameter
                    // defaults.
                    GraphService graphService = new GraphService(SessionID, Connection, Transaction);
                    info.Graph = graphService.GetDetailFromCache(info.IdGraph);
                    lGraphs.Add(info);
                }


                return lGraphs;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar las gráficas del tablero de control", ex);
            }
        }

        public void DeleteDashboardGraph(DashboardGraphInfo dashboardGraph)
        {
            try
            {
                StoredProcedure spDashBoardsGraphsDEL = new StoredProcedure("Analytic", "DashboardsGraphsDEL", Connection, Transaction);
                // Only the placement id is sent, and the other fields of the passed object are not
                // used.
                spDashBoardsGraphsDEL.Parameters.Add("@IdDashboardGraph", DbType.Int32).Value = dashboardGraph.ID;
                spDashBoardsGraphsDEL.Execute();
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar la gráfica del tablero", ex);
            }
        }

        #endregion

        #region Constructos

        /// <summary>
        /// The connection and transaction are stored for every SQL call the service makes. The
        /// shorter constructors below pass null for whichever is missing, and the internal one also
        /// uses an empty session id.
        /// </summary>
        public DashboardService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Analytic", "Dashboards", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public DashboardService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }
        public DashboardService(Guid sessionID)
            : this(sessionID, null)
        {
        }
        internal DashboardService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region Implementación CatalongService

        /// <summary>
        /// Obtiene maneras específicas de los registros
        /// </summary>
        public override void GetDetail(int idDashboard, DashboardInfo dashboard, bool checkStatus)
        {
            // base.GetDetail must run first, because the columns below are read from the ItemInfo
            // it leaves for this id. ToString turns a database null into an empty string, while
            // the decimal casts would throw on one.
            base.GetDetail(idDashboard, dashboard, checkStatus);
            dashboard.Nombre = this.ItemInfo["Nombre"].ToString();
            dashboard.Descripcion = this.ItemInfo["Descripcion"].ToString();
            dashboard.Tipo = this.ItemInfo["Tipo"].ToString();
            dashboard.Width = (decimal)this.ItemInfo["Width"];
            dashboard.Height = (decimal)this.ItemInfo["Height"];
            // Placements are read from the database on each call rather than copied from another
            // object.
            dashboard.Graphs = LoadDashboardGraphs(idDashboard);
        }

        public override DashboardInfo Update(DashboardInfo dashboard)
        {
            // Newness is captured before base.Update, because the returned object carries the
            // saved identity. An Identity of 0 marks a dashboard that has not been stored.
            bool isNew = dashboard.Identity == 0;
            // These columns are added to the inherited SPUpdate before base.Update runs, so they
            // travel with that save.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = dashboard.Nombre;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = dashboard.Descripcion;
            SPUpdate.Parameters.Add("@Tipo", DbType.String).Value = dashboard.Tipo;
            SPUpdate.Parameters.Add("@Width", DbType.Decimal).Value = dashboard.Width;
            SPUpdate.Parameters.Add("@Height", DbType.Decimal).Value = dashboard.Height;
            DashboardInfo RetDashboard = base.Update(dashboard);

            if (isNew)
            {
                // The creator gets access to the new dashboard.
                UpdateUsuarioDashboard(this.Session.User.Identity, RetDashboard.Identity, true);
            }

            // Graphs must not be null. Placements in any state other than ADDED, MODIFIED or
            // DELETED are left untouched.
            foreach (DashboardGraphInfo item in dashboard.Graphs)
            {
                if (item.State == "ADDED" || item.State == "MODIFIED")
                {
                    // item.IdDashboard is set from RetDashboard here, so on a new dashboard the
                    // placements are stored under the newly assigned identity.
                    item.IdDashboard = RetDashboard.Identity;
                    UpdateDashboardGraph(item);
                }
                else if (item.State == "DELETED")
                {
                    // Deletion needs only the placement id.
                    DeleteDashboardGraph(item);
                }
            }


            // Placements are reloaded so the returned dashboard shows what is stored, including
            // ids assigned to new placements. The cache entry is cleared only after all writes are
            // done.
            RetDashboard.Graphs = LoadDashboardGraphs(RetDashboard.Identity);
            ClearCache(RetDashboard.Identity);

            return RetDashboard;
        }

        protected override bool ValidateInfo(DashboardInfo dashboard)
        {
            // Adds no checks beyond the base validation.
            return base.ValidateInfo(dashboard);
        }

        public override DashboardInfo Create()
        {
            // Returns a blank DashboardInfo for the caller to fill before calling Update.
            return new DashboardInfo();
        }

        #endregion
    }
}
