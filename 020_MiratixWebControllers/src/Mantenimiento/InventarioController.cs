/*
 * Adds a save endpoint to the inventory document controller at
 * api/mantenimiento/inventario-general. It stores a posted inventory for a branch given in the
 * query string.
 */
using System;
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using Miratix.Business.Administrador;

namespace Miratix.Web.Controllers.Mantenimiento
{
    [Route("api/mantenimiento/inventario-general")]
    public sealed class InventarioController : DocumentController<InventarioInfo, InventarioDetail, InventarioService, InventarioFacade>
    {
        public InventarioController() : base(new InventarioFacade()) { }

        [HttpPost("save-inventarios")]
        [Route("save-inventarios")]
        public InventarioInfo SaveInventario([FromBody] InventarioInfo inventarioInfo, int idSucursal)
        {
            try
            {
                Facade.Save(SessionID, inventarioInfo, idSucursal);
                // Returns the same InventarioInfo object that was passed to Save, or null if
                // saving fails and HandleException returns.
                return inventarioInfo;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}
