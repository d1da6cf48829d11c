/*
 * Adds a keyword search for configuraciones, filtered by branch and a tipo string, to the
 * inherited catalog actions.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Mantenimiento
{
    [Route("api/mantenimiento/configuraciones")]
    public class ConfiguracionesController : CatalogController<ConfiguracionFacade, ConfiguracionService, ConfiguracionInfo>
    {
        public ConfiguracionesController() : base(new ConfiguracionFacade()) { }

        [HttpGet, Route("search-configuracion")]
        public List<ConfiguracionItem> SearchKeyword(int idBranch, string keyword, string tipo)
        {
            List<ConfiguracionItem> configuracion = null;
            try
            {
                // Builds its own facade instead of using the inherited one. The result stays null
                // when BuscarConfiguraciones throws and HandleException returns, so callers must
                // handle a null list.
                ConfiguracionFacade fac = new ConfiguracionFacade();
                configuracion = fac.BuscarConfiguraciones(this.SessionID, idBranch, keyword, tipo);
            }
            catch(Exception ex)
            {
                this.HandleException("Error al obtener listado de configuraciones", ex);
            }
            return configuracion;
        }
    }
}
