/*
 * Adds a list of equipment types to the inherited catalog actions for equipos de informática
 * tipos.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Mantenimiento
{
    [Route("api/mantenimiento/equipos-informatica-tipos")]
    public class EquiposInformaticaTiposController : CatalogController<EquipoInformaticaTipoFacade,EquipoInformaticaTipoService,EquipoInformaticaTipoInfo>
    {
        public EquiposInformaticaTiposController() : base(new EquipoInformaticaTipoFacade()) { }

        [HttpGet,Route("load-tipos")]
        public List<EquipoInformaticaTipoItem> searchKeyword(string idOrden)
        {
            List<EquipoInformaticaTipoItem> tipos = null;
            try
            {
                EquipoInformaticaTipoFacade fac = new EquipoInformaticaTipoFacade();
                // Returns the whole type list from LoadList, which is called with only the
                // session. The list stays null if the call fails and HandleException returns.
                tipos = fac.LoadList(this.SessionID);
            }
            catch (Exception ex)
            {
                this.HandleException("Error al obtener listado de tipos de equipos", ex);
            }
            return tipos;
        }
    }
}
