/*
 * Exposes the chart of accounts through the generic HierarchyController and adds one action that
 * loads account types for a company.
 */
using System;
using System.Data;
using Miratix.Kernel.Common;
using Miratix.Business.Contabilidad;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Contabilidad
{
    [Route("api/contabilidad/cuentas")]
    public class CuentasController : HierarchyController<CuentaFacade, CuentaService, CuentaInfo>
    {
        public CuentasController() : base(new CuentaFacade())
        { }

        [HttpGet()]
        [Route("load-tipos")]
        public DataTable LoadList(int IdEmpresa) {
            // Initialized empty, so a failed CargarTipos call returns a table with no rows; the
            // call uses a new CuentaFacade rather than the inherited one.
            DataTable dataTable = new DataTable();
            try {
                CuentaFacade cuentaFacade = new CuentaFacade();
                dataTable = cuentaFacade.CargarTipos(this.SessionID, IdEmpresa);
            } catch (Exception ex) {
                this.HandleException("Mensaje de error", ex);
            }
            return dataTable;
        }
    }
}
