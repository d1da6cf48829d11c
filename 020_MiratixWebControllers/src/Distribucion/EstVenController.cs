/*
 * Exposes the EstVen hierarchy at api/distribucion/est-ven through the inherited hierarchy
 * actions. It adds one endpoint that lists the types for a branch.
 */
using Miratix.Business.Distribucion;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Data;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/est-ven")]
    public class EstVenController : HierarchyController<EstVenFacade, EstVenService, EstVenInfo>
    {
        public EstVenController() : base(new EstVenFacade()) { }

        [HttpGet]
        [Route("load-list-tipos")]
        public DataTable LoadListTipos(int idSucursal)
        {
            // The table starts empty, so a failed load returns a table with no rows rather than
            // null.
            DataTable dt = new DataTable();
            try
            {
                dt = Facade.LoadListTipos(SessionID, idSucursal);
            }
            catch (Exception ex)
            {
                HandleException("Error al cargar los tipos de Estructuras de Ventas.", ex);
            }
            return dt;
        }
    }
}
