/*
 * Serves the pagos-tipo catalog at api/tesoreria/pagos-tipo through CatalogController and a new
 * PagoTipoFacade. It adds one list action filtered by branch id, which falls back to an empty
 * DataTable when the query throws.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Web.Controllers.Kernel;
using Miratix.Business.Tesoreria;
using System.Data;

namespace Miratix.Web.Controllers.Tesoreria
{
    [Route("api/tesoreria/pagos-tipo")]
    public class PagosTipoController : CatalogController<PagoTipoFacade, PagoTipoService, PagoTipoInfo>
    {

        public PagosTipoController() : base(new PagoTipoFacade()) { }

        [Route("load-list")]
        [HttpGet]
        public DataTable LoadList(int IdSucursal)
        {
            DataTable Respuesta = new DataTable();
            try
            {
                // This action queries through a new facade, not the inherited Facade.
                PagoTipoFacade obj = new PagoTipoFacade();
                Respuesta = obj.LoadList(SessionID, IdSucursal);
                return Respuesta;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return Respuesta;
            }
        }
    }
}
