/*
 * Exposes a catalog controller under api/mantenimiento/tipos-ordenes bound to TipoOrdenFacade,
 * adding one load-list endpoint that returns the facade's list for the current session as a
 * DataTable.
 */
using System;
using System.Data;
using Miratix.Business.Mantenimiento;
using Microsoft.AspNetCore.Mvc;
using Miratix.Web.Controllers.Kernel;

namespace Miratix.Web.Controllers.Mantenimiento 
{
    [Route("api/mantenimiento/tipos-ordenes")]
    public class TiposOrdenesController : CatalogController<TipoOrdenFacade, TipoOrdenService, TipoOrdenInfo>
    {
        public TiposOrdenesController()
            : base(new TipoOrdenFacade())
        {
            
        }

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int arg)
        {
            // The caller receives this empty table if the facade call fails and HandleException
            // returns.
            DataTable dt = new DataTable();
            try
            {
                var fcd = new TipoOrdenFacade();
                dt = fcd.LoadList(SessionID);
            }
            catch (Exception ex)
            {
                HandleException("Error al obtener los tipos de orden", ex);
            }

            return dt;
        }
    }
}
