/*
 * Serves the RiesgoPuestoInfo catalog at api/contabilidad/riesgos-puestos through
 * CatalogController, and adds get-riesgo-puesto-cbo, which returns the facade's table for one
 * idSucursal.
 */
using System;
using System.Data;
using Microsoft.AspNetCore.Mvc;
using Miratix.Business.Contabilidad;
using Miratix.Business;

namespace Miratix.Web.Controllers.Contabilidad
{
    [Route("api/contabilidad/riesgos-puestos")]
    public class RiesgosPuestosController : Kernel.CatalogController<RiesgoPuestoFacade, RiesgoPuestoService, RiesgoPuestoInfo>
    {
        public RiesgosPuestosController() : base(new RiesgoPuestoFacade())
        {
        }

        [HttpGet]
        [Route("get-riesgo-puesto-cbo")]
        public DataTable GetRiesgoPuestoCBO(int idSucursal)
        {
            try
            {
                // Overwrites the inherited Facade with a new instance on every request before
                // calling it; on failure the action returns null rather than an empty table.
                Facade = new RiesgoPuestoFacade();
                return Facade.GetRiesgoPuestoCBO(this.SessionID, idSucursal);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                return null;
            }
        }
    }
}
