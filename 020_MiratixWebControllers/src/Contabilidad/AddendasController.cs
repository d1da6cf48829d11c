/*
 * Exposes the company's addenda list as a GET endpoint. The facade and session it uses come from
 * the generic catalog controller.
 */
using Miratix.Business.Contabilidad;
using Miratix.Web;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Data;

namespace Miratix.Web.Controllers.Contabilidad
{
    [Route("api/contabilidad/addendas")]
    public class AddendasController : CatalogController<AddendaFacade, AddendaService, AddendaInfo>
    {
        public AddendasController(): base (new AddendaFacade())       
        {

        }       

        [HttpGet]
        [Route("addenda-list")]
        public DataTable AddendaList(int IdEmpresa)
        {
            try
            {
                // The action does no filtering by IdEmpresa itself; it only forwards the company
                // with the session ID to the facade.
                return Facade.AddendaList(this.SessionID, IdEmpresa);
            }
            catch(Exception ex)
            {
                this.HandleException(ex);
                return null;
            }
        }
    }
}
