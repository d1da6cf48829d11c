/*
 * Publishes the generic DocumentController actions for notas under api/credito/notas with no
 * endpoints of its own; its behavior comes from the base class and the NotaFacade given to it.
 */
using Miratix.Business.Credito;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;

namespace Miratix.Web.Controllers.Credito
{
    [Route("api/credito/notas")]
    public class NotasController
        : DocumentController<NotaInfo, NotaDetail, NotaService, NotaFacade>
    {
        #region Constructors

        /// <summary>
        /// Constructor del controlador.
        /// </summary>
        public NotasController()
            : base(new NotaFacade())
        { }

        #endregion

    }
}
