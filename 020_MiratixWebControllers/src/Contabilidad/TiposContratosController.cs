/*
 * Serves the TipoContratoInfo catalog at api/contabilidad/tipos-contratos and adds a load-cbo GET
 * that returns the facade's LoadCbo table for the current session.
 */
using System;
using System.Data;
using Microsoft.AspNetCore.Mvc;
using Miratix.Business.Contabilidad;
using Miratix.Business;

namespace Miratix.Web.Controllers.Contabilidad
{
    [Route("api/contabilidad/tipos-contratos")]
    public class TiposContratosController : Kernel.CatalogController<TipoContratoFacade, TipoContratoService, TipoContratoInfo>
    {
        public TiposContratosController() : base(new TipoContratoFacade())
        {
        }

        [HttpGet]
        [Route("load-cbo")]
        public DataTable LoadCbo()
        {
            try
            {
                // Overwrites the inherited Facade with a new instance on each call; after
                // HandleException the action returns null instead of a table.
                Facade = new TipoContratoFacade();
                return Facade.LoadCbo(this.SessionID);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                return null;
            }
        }
    }
}
