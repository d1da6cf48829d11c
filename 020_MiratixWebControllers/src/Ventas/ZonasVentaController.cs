/*
 * Exposes api/ventas/zonasventa: the inherited catalog actions plus a load-list action returning
 * one company's sales zones as a DataTable.
 */
using System;
using System.Data;
using Miratix.Business.Ventas;
using Miratix.Ventas.Schema.Registro;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Ventas
{
    [Route("api/ventas/zonasventa")]
    public class ZonasVentaController : CatalogController<ZonaVentaFacade, ZonaVentaService, ZonaVentaInfo>
    {
        public ZonasVentaController() : base(new ZonaVentaFacade()) { }

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int IdEmpresa)
        {
            // Stays an empty table when the facade throws and HandleException returns, so callers
            // never get null from this action.
            var data = new DataTable();

            try
            {
                var facade = new ZonaVentaFacade();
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
