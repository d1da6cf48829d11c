/*
 * Exposes advance-payment documents through the generic DocumentController, which is built on an
 * AnticipoFacade. Adds one keyword search scoped to a branch.
 */
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Miratix.Business.Credito;
using Miratix.Kernel.Common;
using Miratix.Kernel.Security;
using System.Collections.Generic;
using System;

namespace Miratix.Web.Controllers.Credito
{
    /// <summary>
    /// Define una clase que proporciona servicios web al recurso Anticipos
    /// </summary>
    [Route("api/credito/anticipos")]
    public class AnticiposController : DocumentController<AnticipoInfo, AnticipoDetail, AnticipoService, AnticipoFacade>
    {

        /// <summary>
        /// Inicializa una nueva instancia de la clase AnticiposController
        /// </summary>
        public AnticiposController()
            : base(new AnticipoFacade())
        { }

        [HttpGet]
        [Route("search-anticipos")]
        public List<AnticipoItem> SearchKeyword(int idBranch, string keyword)
        {
            List<AnticipoItem> list = null;
            try
            {
                // The search uses a new facade rather than the inherited one. Because list starts
                // as null, a failed search yields null rather than an empty list once
                // HandleException returns, and the custom message goes along with the exception.
                AnticipoFacade anticipoFacade = new AnticipoFacade();
                list = anticipoFacade.SearchAnticipos(SessionID, idBranch, keyword);

            }
            catch (Exception exception)
            {
                HandleException("Error al obtener la lista de anticipos", exception);
            }
            return list;
        }
    }
}
