/*
 * Serves the assemblies catalog under api/kernel/custom/ensamblados and adds a load-list action
 * that returns the full list as a DataTable.
 */
using Miratix.Kernel.Custom;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Data;

namespace Miratix.Web.Controllers.Custom
{
    [Microsoft.AspNetCore.Mvc.Route("api/kernel/custom/ensamblados")]
    public class EnsambladosController : CatalogController<EnsambladoFacade, EnsambladoService, EnsambladoInfo>
    {
        public EnsambladosController() : base(new EnsambladoFacade()) { }
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("load-list")]
        public DataTable LoadList()
        {
            try
            {
                DataTable lstResults = Facade.LoadList(SessionID);

                return lstResults;
            }
            catch (Exception ex)
            {
                // The fixed prefix makes the message start with "Mensaje de error => ", so the
                // generic fallback in HandleException is never used here.
                HandleException("Mensaje de error",ex);
                return null;
            }
        }
    }
}
