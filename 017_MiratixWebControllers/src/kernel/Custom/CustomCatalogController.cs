/*
 * Reads and saves per-company catalog customization options. Each action builds its own
 * CustomCatalogFacade and passes the request session and the company id, so the controller keeps
 * no state between calls.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Custom;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Kernel.Custom
{
    [Route("api/kernel/custom/catalog")]
    public class CustomCatalogController : BaseController
    {
        [HttpGet]
        [Route("load")]
        public List<CatalogOptions> Load(int idEmpresa)
        {
            // Stays null when the facade throws, so a failed load returns null after
            // HandleException runs.
            List<CatalogOptions> res = null;
            try
            {
                var fac = new CustomCatalogFacade();
                res = fac.Load(SessionID, idEmpresa);
            }
            catch (Exception ex)
            {
                HandleException("Error al cargar las opciones de personalización de catálogos", ex);
            }

            return res;
        }

        [HttpPost]
        [Route("update")]
        public void Update(int idEmpresa, [FromBody] List<CatalogOptions> configuration)
        {
            try
            {
                var fac = new CustomCatalogFacade();
                // The posted list is passed on as received, and the action has no return value, so
                // a failure only surfaces through HandleException.
                fac.Update(SessionID, idEmpresa, configuration);
            }
            catch (Exception ex)
            {
                HandleException("Error al guardar las opciones de personalización de catálogos", ex);
            }
        }
    }
}
