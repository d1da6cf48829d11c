/*
 * Exposes dashboard endpoints under api/analytic/dashboards on top of the generic catalog
 * controller, which receives a DashboardFacade at construction. Each extra action swaps in a fresh
 * DashboardFacade and forwards the current SessionID with its arguments. On any exception, the
 * action hands it to HandleException and returns a failure value: null for the two actions that
 * return data, and false for the two that return only success.
 */
using System;
using System.Collections.Generic;
using Miratix.Business.Analytic;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Security;
using Newtonsoft.Json.Linq;
using DashboardInfo = Miratix.Business.Analytic.DashboardInfo;
using Miratix.Kernel;

namespace Miratix.Web.Controllers.Analytic
{
    [Route("api/analytic/dashboards")]
    public class DashboardsController : Kernel.CatalogController<DashboardFacade, DashboardService, DashboardInfo>
    {
        public DashboardsController()
            :base(new DashboardFacade())
        {
        }

        [HttpGet, Route("load-dashboards-usuario")]
        public List<DashboardInfo> LoadDashboardByUsuario(int idUsuario)
        {
            try
            {
                // Replaces the Facade set by the constructor, so each request works through its
                // own new facade instance.
                Facade = new DashboardFacade();
                return Facade.LoadDashboardByUsuario(SessionID, idUsuario);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }

        [HttpPost, Route("update-usuario-dashboard")]
        public bool UpdateUsuarioDashboard(int idUsuario, int idDashboard, bool acceso)
        {
            try
            {
                Facade = new DashboardFacade();
                Facade.UpdateUsuarioDashboard(SessionID, idUsuario, idDashboard, acceso);
                // true only means the facade call finished without throwing; the facade's own
                // result, if any, is not examined.
                return true;
            }
            catch (Exception e)
            {
                HandleException(e);
                return false;
            }
        }

        [HttpPost, Route("update-dashboard-graph")]
        public DashboardGraphInfo UpdateDashboardGraph([FromBody]DashboardGraphInfo info)
        {
            try
            {
                Facade = new DashboardFacade();
                // Returns whatever graph object the facade gives back rather than echoing the
                // posted body, so callers should use the response.
                return Facade.UpdateDashboardGraph(SessionID, info);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }

        [HttpPost, Route("delete-dashboard-graph")]
        public bool DeleteDashboardGraph([FromBody]DashboardGraphInfo dashboardGraph)
        {
            try
            {
                Facade = new DashboardFacade();
                Facade.DeleteDashboardGraph(SessionID, dashboardGraph);
                return true;
            }
            catch (Exception e)
            {
                HandleException(e);
                return false;
            }
        }
    }
}
