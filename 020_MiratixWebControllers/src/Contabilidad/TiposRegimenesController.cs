/*
 * Serves the TipoRegimenInfo catalog at api/contabilidad/tipos-regimenes and adds a load-cbo GET
 * that returns the facade's LoadCBO table for the current session.
 */
using System;
using System.Data;
using Microsoft.AspNetCore.Mvc;
using Miratix.Business.Contabilidad;
using Miratix.Business;

namespace Miratix.Web.Controllers.Contabilidad
{
    [Route("api/contabilidad/tipos-regimenes")]
    public class TiposRegimenesController : Kernel.CatalogController<TipoRegimenFacade, TipoRegimenService, TipoRegimenInfo>
    {
        public TiposRegimenesController() : base(new TipoRegimenFacade())
        {
        }

        [HttpGet]
        [Route("load-cbo")]
        public DataTable LoadCbo()
        {
            try
            {
                // Overwrites the inherited Facade with a new instance on each call; a failure
                // returns null after HandleException rather than an empty table.
                Facade = new TipoRegimenFacade();
                return Facade.LoadCBO(this.SessionID);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                return null;
            }
        }


    }
}
