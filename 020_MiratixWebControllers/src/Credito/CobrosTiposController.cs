using System;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Miratix.Business.Credito;
using System.Data;

namespace Miratix.Web.Controllers.Credito
{
    /// <summary>
    /// Define una clase que proporciona servicios web al recurso CobrosTipos
    /// </summary>
    [Route("api/credito/cobros-tipos")]
    public class CobrosTiposController : CatalogController<CobroTipoFacade, CobroTipoService, CobroTipoInfo>
    {
        /// <summary>
        /// Inicializa una nueva instancia de la clase CobrosTiposController
        /// </summary>
        public CobrosTiposController()
            : base(new CobroTipoFacade())
        { }

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int idBranch, bool todos)
        {
            DataTable list = new DataTable();
            try
            {
                CobroTipoFacade pOSFacade = new CobroTipoFacade();
                list = pOSFacade.LoadList(SessionID, idBranch, todos);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
            return list;
        }
    }
}
