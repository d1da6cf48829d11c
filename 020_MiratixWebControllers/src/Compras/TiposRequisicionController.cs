/*
 * Exposes requisition types as a catalog under a fixed route and adds one action listing the types
 * for a given IdSucursal.
 */
using Miratix.Business.Compras;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Data;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/tipos-requisicion")]
    public class TiposRequisicionController : CatalogController<TipoRequisicionFacade, TipoRequisicionService, TipoRequisicionInfo> {

        #region Constructors

        public TiposRequisicionController() : base(new TipoRequisicionFacade())
        {
        }

        #endregion

        #region Actions

        /// <summary>
        /// Starts from an empty table, so a failed lookup returns an empty DataTable instead of
        /// null, provided HandleException returns.
        /// </summary>
        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int IdSucursal)
        {
            DataTable list = new DataTable();
            try
            {
                list = Facade.LoadList(SessionID, IdSucursal);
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
