/*
 * Exposes the GastoTipo catalog: CatalogController supplies the standard endpoints, and LoadList
 * adds one that asks the facade for the items of a given IdSucursal in the current session.
 */
using Miratix.Business.Compras;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using MiratixKernel = Miratix.Kernel;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/gastos-tipos")]
    public class GastosTiposController : CatalogController<GastoTipoFacade, GastoTipoService, GastoTipoInfo>
    {
        public GastosTiposController() : base(new GastoTipoFacade())
        {
        }

        [HttpGet("load-list")]
        public List<GastoTipoItem> LoadList(int IdSucursal)
        {

            // Pre-set to an empty list so the response is empty rather than null if the facade
            // throws and HandleException returns.
            List<GastoTipoItem> datos = new List<GastoTipoItem>();
            try
            {
                datos = Facade.LoadList(SessionID, IdSucursal);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return datos;
        }
    }
}
