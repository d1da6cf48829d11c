/*
 * Adds a data-type list endpoint that returns the facade's rows for idSucursal as a DataTable, or
 * null after HandleException on failure.
 */
using System;
using System.Data;
using Miratix.Kernel.BPM;
using Miratix.Kernel;
using Miratix.Utils;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Kernel.BPM
{
    [Route("api/kernel/bpm/tiposdato")]
    public class TiposDatoController : CatalogController<TipoDatoFacade, TipoDatoService, TipoDatoInfo>
    {
        public TiposDatoController():base(new TipoDatoFacade())
        {
        }
        [HttpGet, Route("load-list")]
        public DataTable LoadList(int idSucursal)
        {
            try
            {
                // Unlike the analytic list endpoints, this uses the base Facade and returns null,
                // not an empty table, when loading fails.
                var facade = Facade;
                return facade.LoadList(SessionID, idSucursal);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }
    }
}
