/*
 * Serves units of measure on top of the generic catalog controller and adds a list endpoint
 * filtered by unit type, which uses a locally built UnidadMedidaFacade.
 */
using System;
using Miratix.Business.Inventario;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Inventario
{
    [Route("api/inventario/unidades-medida")]
    public class UnidadesMedidaController : CatalogController<UnidadMedidaFacade, UnidadMedidaService, UnidadMedidaInfo>
    {
        public UnidadesMedidaController() : base(new UnidadMedidaFacade()) { }

        [HttpGet("load-list")]
        public System.Data.DataTable LoadList(int idUnidadMedidaTipo)
        {
            // If HandleException returns after a failure, this empty table is returned instead of
            // null.
            System.Data.DataTable response = new System.Data.DataTable();
            try
            {
                var facade = new UnidadMedidaFacade();
                response = facade.LoadList(SessionID, idUnidadMedidaTipo);
            }
            catch (Exception exception)
            {
                base.HandleException("Error al cargar las unidades de medida.", exception);
            }
            return response;
        }
    }
}
