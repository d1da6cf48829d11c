using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Miratix.Business.Credito;
using Miratix.Kernel.Common;
using Miratix.Kernel.Security;

namespace Miratix.Web.Controllers.Credito
{
    /// <summary>
    /// Define una clase que proporciona servicios web al recurso Cajeros
    /// </summary>
    [Route("api/credito/cajeros")]
    public class CajerosController : CatalogController<CajeroFacade, CajeroService, CajeroInfo>
    {

        /// <summary>
        /// Inicializa una nueva instancia de la clase CajerosController
        /// </summary>
        public CajerosController()
            : base(new CajeroFacade())
        { }
    }
}
