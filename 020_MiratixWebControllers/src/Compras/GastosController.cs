/*
 * Serves expense documents at api/compras/gastos through DocumentController. It adds a query for
 * new detail lines by budget ID and an update of the receipts attached to a posted expense.
 */
using Miratix.Business;
using Miratix.Business.Compras;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/gastos")]
    public class GastosController : DocumentController<GastoInfo, GastoDetail, GastoService, GastoFacade>
    {
        public GastosController()
            : base(new GastoFacade())
        {
        }

        [HttpGet]
        [Route("detalle-new")]
        public List<GastoDetail> LoadDetailNew(string idPresupuesto)
        {
            try
            {
                // Replaces the facade with a new instance before requesting the new detail lines.
                // Errors yield null.
                Facade = new GastoFacade();
                return Facade.DetailNew(SessionID, idPresupuesto);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpPost]
        [Route("comprobantes-update")]
        public bool ComprobantesUpdate(string idGasto, [FromBody] GastoInfo gasto)
        {
            try
            {
                // Only the posted GastoInfo goes to UpdateComprobantes. The result is true if the
                // call returned, and false if it threw and HandleException returned.
                Facade.UpdateComprobantes(SessionID, gasto);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }
    }
}
