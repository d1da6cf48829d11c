/*
 * Exposes count types through CatalogController and adds a list for a given branch, returned as a
 * DataTable.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Miratix.Business.Distribucion;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using System.Data;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/tipos-conteos")]
    public class TiposConteosController : CatalogController<TipoConteoFacade, TipoConteoService, TipoConteoInfo>
    {
        public TiposConteosController()
            :base(new TipoConteoFacade())
        { }

        [HttpGet]
        [Route("get-tipos-conteo-cbo")]
        public DataTable LoadTipoConteoCBO(int idSucursal)
        {
            try
            {
                // Replaces the inherited Facade with a new instance before querying, so later
                // calls on this controller object use that new facade. Null is returned when the
                // load fails.
                Facade = new TipoConteoFacade();
                DataTable list = Facade.LoadTipoConteoCBO(SessionID, idSucursal);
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
