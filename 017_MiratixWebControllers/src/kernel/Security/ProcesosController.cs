/*
 * Serves the process catalog and a list of process types. The types come back as a DataTable, so
 * their columns are set by the facade rather than by a typed model.
 */
using System;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers;
using System.Data;

using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Kernel.Security
{
    [Route("api/kernel/security/procesos")]
    public class ProcesosController : CatalogController<ProcesoFacade, ProcesoService, ProcesoInfo>
    {

        public ProcesosController() : base(new ProcesoFacade()) { }

        [HttpGet]
        [Route("load-tipos")]
        public DataTable LoadTiposProceso()
        {

            try
            {
                var tiposProcesos = this.Facade.LoadTiposProcesoList(SessionID);
                return tiposProcesos;
            }
            catch (Exception ex)
            {
                // Returns null instead of a table when the facade throws.
                HandleException(ex);
                return null;
            }

        }

    }
}
