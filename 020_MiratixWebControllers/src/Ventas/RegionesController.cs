/*
 * Exposes api/ventas/regiones: the inherited catalog actions plus a load-list action that returns
 * the regions of one company as a DataTable.
 */
using System;
using System.Data;
using Miratix.Business.Ventas;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Ventas
{
    [Route("api/ventas/regiones")]
    public class RegionesController : CatalogController<RegionFacade, RegionService, RegionInfo>
    {
        public RegionesController() : base(new RegionFacade ()) { }

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int IdEmpresa)
        {
            // Stays an empty table if the facade throws and HandleException returns, so the
            // response is never null.
            var data = new DataTable();
            
            try
            {
                var facade = new RegionFacade();
                data = facade.LoadList(SessionID, IdEmpresa);
            }
            catch (Exception ex)
            {
                HandleException("Mensaje de error", ex);
            }

            return data;
        }
    }
}
