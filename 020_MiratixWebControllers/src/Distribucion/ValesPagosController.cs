/*
 * Exposes vale payments as documents and adds a query of pending items for a date range, a text
 * filter and a branch.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Miratix.Business.Distribucion;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/vales-pagos")]
    public class ValesPagosController : DocumentController<ValePagoInfo, ValePagoDetail, ValePagoService, ValePagoFacade>
    {
        public ValesPagosController()
            :base(new ValePagoFacade())
        { }

        [HttpGet]
        [Route("get-pendientes")]
        public List<ValePagoPendiente> Pendientes(DateTime fechaIni, DateTime fechaFin, string filtro, int idSucursal)
        {
            try
            {
                // The inherited Facade is replaced by a new instance before the query. Dates,
                // filter and branch reach the facade unchanged, and null is returned on failure.
                Facade = new ValePagoFacade();
                var list = Facade.Pendientes(SessionID, fechaIni, fechaFin, filtro, idSucursal);
                return list;
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
            return null;
        }
    }
}
