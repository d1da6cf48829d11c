/*
 * Serves distribution cells on top of the generic catalog controller. It lists the cells of a
 * branch, stores an area sent in the request body, and returns a file link to a cell's area in KML
 * form. The list and KML actions use the inherited Facade, while the area upload builds its own
 * CelulaFacade.
 */
using System;
using Miratix.Business.Distribucion;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/celulas")]
    public class CelulasController : CatalogController<CelulaFacade, CelulaService, CelulaInfo>
    {
        public CelulasController() : base(new CelulaFacade()) { }

        [HttpGet("load-list")]
        public System.Data.DataTable LoadList(int idSucursal)
        {
            // The table is created before the call, so if HandleException returns after a failure
            // the caller still gets an empty table, not null.
            System.Data.DataTable response = new System.Data.DataTable();
            try
            {
                response = Facade.LoadList(SessionID, idSucursal);
            }
            catch (Exception exception)
            {
                base.HandleException("Error al cargar la lista de celulas de distribución .", exception);
            }
            return response;
        }
        

        [HttpPost("area-from-file")]
        public bool AreaFromFile([FromBody]CelulaArea info)
        {
            try
            {
                // A local facade is used here, so the inherited Facade is not touched.
                var facade = new CelulaFacade();

                facade.AreaFromFile(SessionID, info);

                // true only means the facade call returned without an exception. If
                // HandleException returns after a failure, false is sent back.
                return true;
            }
            catch (Exception exception)
            {
                base.HandleException(exception);
                return false;
            }
        }

        [HttpGet("area-kml")]
        public FileLink GetAreaKml(int IdCelula)
        {
            try
            {
                var response = Facade.GetAreaKml(SessionID, IdCelula);

                return response;
            }
            catch (Exception exception)
            {
                base.HandleException(exception);
                return null;
            }
        }
    }
}
