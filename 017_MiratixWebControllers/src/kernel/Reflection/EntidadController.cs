/*
 * Loads entity metadata grouped by assembly for the current session through a new EntidadFacade,
 * at api/kernel/reflection/entidad/load-assemblies.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Reflection;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Kernel.Reflection
{
    [Route("api/kernel/reflection/entidad")]
    public class EntidadController : BaseController
    {

        [HttpGet("load-assemblies")]
        public List<EntidadInfo> LoadAssemblies(Guid sesionID)
        {
            try
            {
                var facade = new EntidadFacade();
                return facade.LoadAssemblies(SessionID);
            }
            catch (Exception ex)
            {
                // On any exception the action returns null after HandleException.
                HandleException(ex);
                return null;
            }
        }
    }
}
