/*
 * Exposes supplier types as a catalog under a fixed route and adds one action that lists the types
 * for a given idSucursal.
 */
using Miratix.Business.Compras;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Data;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/proveedores-tipos")]
    public class ProveedoresTiposController : CatalogController<ProveedorTipoFacade, ProveedorTipoService, ProveedorTipoInfo> {

        #region Constructors

        public ProveedoresTiposController() : base(new ProveedorTipoFacade())
        {
        }

        #endregion

        #region Actions

        /// <summary>
        /// Starts from an empty table, so a failed lookup returns an empty DataTable rather than
        /// null, provided HandleException returns.
        /// </summary>
        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int idSucursal)
        {
            DataTable list = new DataTable();
            try
            {
                list = Facade.LoadList(SessionID, idSucursal);
                
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return list;
        }

        #endregion

    }
}
