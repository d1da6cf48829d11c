/*
 * Serves unit-of-measure types on top of the generic catalog controller and adds a list endpoint
 * that loads every type for the session through a local UnidadMedidaTipoFacade.
 */
using System;
using Miratix.Business.Inventario;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Inventario
{
    [Route("api/inventario/unidades-medida-tipo")]
    public class UnidadesMedidaTipoController : CatalogController<UnidadMedidaTipoFacade, UnidadMedidaTipoService, UnidadMedidaTipoInfo>
    {
        public UnidadesMedidaTipoController() : base(new UnidadMedidaTipoFacade()) { }


        [HttpGet("load-list")]
        public System.Data.DataTable LoadList(int arg)
        {
            // The empty table is what callers receive when the load throws and HandleException
            // returns normally.
            System.Data.DataTable response = new System.Data.DataTable();
            try
            {
                var facade = new UnidadMedidaTipoFacade();
                response = facade.LoadList(SessionID);
            }
            catch (Exception exception)
            {
                base.HandleException("Mensaje de error", exception);
            }
            return response;
        }
    }
}
