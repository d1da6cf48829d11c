/*
 * Exposes TipoNomina catalog endpoints at api/rh/tipos-nominas, all inherited from
 * CatalogController and bound to a new TipoNominaFacade.
 */
using Miratix.Business.RH;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/tipos-nominas")]
    public class TiposNominasController : CatalogController<TipoNominaFacade, TipoNominaService, TipoNominaInfo>
    {
        public TiposNominasController() : base(new TipoNominaFacade())
        {
        }
    }
}
