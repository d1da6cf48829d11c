/*
 * Exposes vale types through CatalogController and adds a list for a given branch, returned as a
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
    [Route("api/distribucion/vales-tipos")]
    public class ValesTiposController : CatalogController<ValeTipoFacade, ValeTipoService, ValeTipoInfo>
    {
        public ValesTiposController()
            :base(new ValeTipoFacade())
        { }

        [HttpGet]
        [Route("get-tipos-vale-cbo")]
        public DataTable LoadValeTipoCBO(int idSucursal)
        {
            try
            {
                // Assigns a new facade to the inherited Facade property before loading, which
                // replaces the one set in the constructor. Null is returned when the load fails.
                Facade = new ValeTipoFacade();
                DataTable list = Facade.LoadValeTipoCBO(SessionID, idSucursal);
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
