/*
 * Serves the RetencionInfo catalog at api/contabilidad/retenciones. Standard catalog operations
 * come from CatalogController over a RetencionFacade, and one extra GET returns the tipos table
 * for a given IdEmpresa.
 */
using System;
using System.Data;
using Microsoft.AspNetCore.Mvc;
using Miratix.Business.Contabilidad;
using Miratix.Business;

namespace Miratix.Web.Controllers.Contabilidad
{
    [Route("api/contabilidad/retenciones")]
    public class RetencionesController : Kernel.CatalogController<RetencionFacade, RetencionService, RetencionInfo>
    {
        public RetencionesController() : base(new RetencionFacade())
        {
        }

        [HttpGet]
        [Route("load-tipos")]
        public DataTable LoadList(int IdEmpresa)
        {
            DataTable response = new DataTable();
            try
            {
                RetencionFacade facade = new RetencionFacade();
                // Uses a facade created for this call rather than the inherited one; the empty
                // table set above is returned if loading throws and HandleException returns.
                response = facade.LoadTipos(this.SessionID, IdEmpresa);

            }
            catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
            }

            return response;
        }



    }
}
