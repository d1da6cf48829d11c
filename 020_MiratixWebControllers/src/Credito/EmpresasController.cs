/*
 * Publishes the generic CatalogController actions for empresas under api/credito/empresas and adds
 * no endpoints of its own; all behavior comes from the base class and the EmpresaFacade passed to
 * it.
 */
using Miratix.Business.Credito;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;

namespace Miratix.Web.Controllers.Credito
{
    [Route("api/credito/empresas")]
    public class EmpresasController
        : CatalogController<EmpresaFacade, EmpresaService, EmpresaInfo>
    {
        #region Constructors

        /// <summary>
        /// Constructor del controlador.
        /// </summary>
        public EmpresasController()
            : base(new EmpresaFacade())
        { }

        #endregion

    }
}
