/*
 * Serves the human settlements catalog under api/kernel/general/asentamientos-humanos and adds a
 * keyword search to the inherited CatalogController actions.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.General;
using Miratix.Web.Controllers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Kernel.General
{
    [Route("api/kernel/general/asentamientos-humanos")]
    public class AsentamientosHumanosController : CatalogController<AsentamientoHumanoFacade, AsentamientoHumanoService, AsentamientoHumanoInfo>
    {
        public AsentamientosHumanosController() : base(new AsentamientoHumanoFacade()) { }

        [HttpGet]
        [Route("search-asentamiento")]
        public List<AsentamientoHumanoItem> Search(int idBrach, string keyword, string codigoPostal)
        {
            try
            {
                // Starts as an empty list, so a null or empty keyword returns no results without
                // calling the facade. codigoPostal is forwarded unchecked and may be null.
                var result = new List<AsentamientoHumanoItem>();
                if (keyword != null && keyword != string.Empty)
                {
                    result = this.Facade.Search(SessionID, idBrach, keyword, codigoPostal);
                }
                return result;
            }
            catch (Exception ex)
            {
                // An exception during the search yields null rather than the empty list.
                HandleException(ex);
                return null;
            }
        }

    }
}
