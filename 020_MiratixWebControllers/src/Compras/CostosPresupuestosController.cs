/*
 * Serves budget cost documents at api/compras/costos-presupuestos through the generic
 * DocumentController. It adds one action that asks the facade for new detail lines for a given
 * budget ID.
 */
using Miratix.Business.Compras;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Compras
{
   [Route("api/compras/costos-presupuestos")]
    public class CostosPresupuestosController : DocumentController<CostoPresupuestoInfo, CostoPresupuestoDetail, CostoPresupuestoService, CostoPresupuestoFacade>
    {
        public CostosPresupuestosController()
            : base(new CostoPresupuestoFacade())
        {
        }

        [HttpGet]
        [Route("detalle-new")]
        public List<CostoPresupuestoDetail> LoadDetailNew(string idPresupuesto)
        {
            try
            {
                // A fresh facade replaces the inherited instance before DetailNew is called. A
                // failure goes to HandleException and yields null.
                Facade = new CostoPresupuestoFacade();
                return Facade.DetailNew(SessionID, idPresupuesto);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}
