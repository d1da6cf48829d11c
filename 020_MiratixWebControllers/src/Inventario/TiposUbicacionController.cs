/*
 * Serves location types on top of the generic catalog controller and adds a list endpoint that
 * loads every type for the session through a locally built TipoUbicacionFacade.
 */
using System;
using System.Data;
using Miratix.Business.Inventario;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Inventario
{
    [Route("api/inventario/tipos-ubicacion")]
    public class TiposUbicacionController : CatalogController<TipoUbicacionFacade, TipoUbicacionService, TipoUbicacionInfo>
    {
        public TiposUbicacionController() : base(new TipoUbicacionFacade()) { }

        [HttpGet("load-list")]
        public DataTable LoadList(int arg)
        {
            // The empty table is returned if the facade throws and HandleException returns
            // normally.
            DataTable response = new DataTable();
            try
            {
                var facade = new TipoUbicacionFacade();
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
